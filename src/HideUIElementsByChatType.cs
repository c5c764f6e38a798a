/*
 * Shows FriendsObjects for a friend chat and GroupObjects for a group chat, using the type stored
 * by SetType; Hide applies it.
 */
using UnityEngine;

public class HideUIElementsByChatType : MonoBehaviour
{
    /// <summary>
    /// Until SetType is called, this holds TypeChat's zero value.
    /// </summary>
    private TypeChat _chatType;

    public GameObject[] FriendsObjects;
    public GameObject[] GroupObjects;

    public void Hide()
    {
        foreach (var obj in FriendsObjects)
        {
            obj.SetActive(_chatType == TypeChat.Friend);
        }   

        foreach (var obj in GroupObjects)
        {
            obj.SetActive(_chatType == TypeChat.Group);
        }
    }

    public void SetType(TypeChat type)
    {
        _chatType = type;
    }
}
