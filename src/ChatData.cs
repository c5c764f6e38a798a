using System;

// Tells the socket which chat the user has opened.
[Serializable]
public class ChatData
{
    public string username;
    public int userId;
    public int chatId;
    public string pathImage;
}
