/// <summary>
/// Marks a chat as a friend chat or a group chat.
/// </summary>
public enum TypeChat
{
    Friend,
    Group
}
