/*
 * Acts as the scene entry point. Start copies the inspector-assigned components into static fields
 * on G, which the other scripts read (for example G.ChatView and G.ShowMembersGroup), and only
 * then calls LoginUser.Initialize.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Main : MonoBehaviour
{
    public ChatView ChatView;
    public WebConnection WebConnection;
    public FriendsView FriendsView;
    public HideUIElementsByChatType HideUIElementsByChatType;
    public ShowMembersGroup ShowMembersGroup;
    public GameObject GroupView;
    public UnityMainThreadDispatcher UnityMainThreadDispatcher;
    public ShowRequestFriend ShowRequestFriend;
    public ListOfConversations ListOfConversations;
    public UserInfo[] UsersInfo;
    /// <summary>
    /// FormerlySerializedAs lets values serialized under the given name load into this field.
    /// </summary>
    [FormerlySerializedAs("AnotherActionMessage")]
    public AnotherAction anotherAction;
    [FormerlySerializedAs("HintMessageAction")]
    public HintAction hintAction;
    public EmojySystem EmojySystem;
    public LoginUser LoginUser;

    public void Start()
    {
        G.ChatView = ChatView;
        G.ListOfConversations = ListOfConversations;
        G.HideUIElementsByChatType = HideUIElementsByChatType;
        G.ShowMembersGroup = ShowMembersGroup;
        G.FriendsView = FriendsView;
        G.GroupView = GroupView;
        G.WebConnection = WebConnection;
        G.UnityMainThreadDispatcher = UnityMainThreadDispatcher;
        G.ShowRequestFriend = ShowRequestFriend;
        G.UsersInfo = UsersInfo;
        G.EmojySystem = EmojySystem;
        
        G.AnotherAction = anotherAction;
        G.HintAction = hintAction;

        // Login starts last so that any lookup on G it triggers finds the references already set.
        LoginUser.Initialize();
    }
}
