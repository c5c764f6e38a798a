/*
 * Static slots through which scripts reach the chat view, lists, socket connection, main-thread
 * dispatcher and other single scene objects; each holds null until assigned, so reading one
 * earlier gives null.
 */
using UnityEngine;

// Shared scene references; Main.Start fills them before login starts.
public static class G
{
    public static ChatView ChatView;
    public static ListOfConversations ListOfConversations;
    public static HideUIElementsByChatType HideUIElementsByChatType;
    public static ShowMembersGroup ShowMembersGroup;
    public static FriendsView FriendsView;
    public static GameObject GroupView;
    public static WebConnection WebConnection;
    public static UnityMainThreadDispatcher UnityMainThreadDispatcher;
    public static ShowRequestFriend ShowRequestFriend;
    public static UserInfo[] UsersInfo;
    public static EmojySystem EmojySystem;
    public static AnotherAction AnotherAction;
    public static HintAction HintAction;
}
