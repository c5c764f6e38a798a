/*
 * Holds a scroll rect and a game object reference, with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsView : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public GameObject NotRequest;
}
