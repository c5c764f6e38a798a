/*
 * Row for a pending friend request. Initialization fills name, status text, avatar and online
 * color, and stores type and state. Cancel posts the type, the client's id and the row's username
 * to URLCancel. Apply posts the id and username to URLApply. On success it reads back the
 * conversation entries, adds the friend's chat to G.ListOfConversations and sends the client's own
 * entry over the web socket. It then destroys the row and runs Cancel. Both handlers destroy the
 * row's game object.
 */
using System.Collections;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WaitingUsersView : MonoBehaviour
{
    public TMP_Text Username;
    public TMP_Text Status;
    public Image Image;
    public Image StateStatus;
    public GameObject ApplyFriend;

    public string URLCancel;
    public string URLApply;
    public string Type;
    public string State;
    

    public void Initialization(string username, string status, string type, string state, Sprite sprite)
    {
        Username.text = username;
        Status.text = status;
        Image.sprite = sprite;
        Type = type;
        State = state;
        // Only the exact text "Online" shows green, and anything else shows gray.
        StateStatus.color = state == "Online" ? Color.green : Color.gray;
    }

    public void OnCancel()
    { 
        StartCoroutine(Cancel());
        Destroy(gameObject);
    }

    public IEnumerator Cancel()
    {
        WWWForm form = new WWWForm();
        print(Type);
        
        form.AddField("type", Type);
        form.AddField("id_user", ClientInfo.Instance.Id);
        // The friend is identified by the username text shown in the row.
        form.AddField("friend", Username.text);
        
        using var rqst = UnityWebRequest.Post(URLCancel, form); 
        yield return rqst.SendWebRequest();
    }
    
    public void OnApply()
    {
        StartCoroutine(Apply());
    }
    
    public IEnumerator Apply()
    {
        WWWForm form = new WWWForm();

        form.AddField("id_user", ClientInfo.Instance.Id);
        form.AddField("friend", Username.text);
        
        using var rqst = UnityWebRequest.Post(URLApply, form); 
        yield return rqst.SendWebRequest();

        if (rqst.result == UnityWebRequest.Result.Success)
        {
            // The response should hold the client's own entry, matched by name, plus the friend's.
            // Any entry with another name is taken as the friend, and the last one wins.
            ConversationData[] conversationDatas = JsonConvert.DeserializeObject<ConversationData[]>(rqst.downloadHandler.text);
            Sprite banner = null;
            Sprite avatar = null;
            
            int indexConversationData = -1;
            int indexFriendConversationData = -1;

            for (int i = 0; i < conversationDatas.Length; i++)
            {
                if (conversationDatas[i].name == ClientInfo.Instance.Username)
                {
                    indexConversationData = i;
                }
                else
                {
                    indexFriendConversationData = i;
                }
            }

            // The banner and avatar stay null when their base64 field is null.
            if (conversationDatas[indexFriendConversationData].base64Banner != null)
            {
                banner = DownloaderImage.Instance.DecodeImage(conversationDatas[indexFriendConversationData].base64Banner);
            }
            if (conversationDatas[indexFriendConversationData].base64Image != null)
            {
                avatar = DownloaderImage.Instance.DecodeImage(conversationDatas[indexFriendConversationData].base64Image);
            }
                        
            G.ListOfConversations.AddConversation(conversationDatas[indexFriendConversationData].idChat, 
                conversationDatas[indexFriendConversationData].name,
                conversationDatas[indexFriendConversationData].status,
                    avatar,
                    banner);
                        
            // Copy of the client's own entry, carrying the friend's name in nameToSend.
            ConversationData conversationData = new ConversationData()
            {
                idChat = conversationDatas[indexConversationData].idChat,
                name = conversationDatas[indexConversationData].name,
                status = conversationDatas[indexConversationData].status,
                base64Image = conversationDatas[indexConversationData].base64Image,
                base64Banner = conversationDatas[indexConversationData].base64Banner,
                nameToSend = conversationDatas[indexFriendConversationData].name
            };
                        
            string serializeConversationData = 
                JsonConvert.SerializeObject(conversationData);
            G.WebConnection.WebSocket.SendAsync(serializeConversationData, null);
                        
            Destroy(gameObject);
            // Apply ends by running Cancel with the same friend and the stored type.
            yield return Cancel();
        }
        else
        {
            // On failure only the error is printed, and the row stays.
            print(rqst.error);
        }
    }
}
