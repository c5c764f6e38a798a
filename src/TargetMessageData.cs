using System;

// Tells the socket that a message was sent to a chat; jsonString is the stored message.
[Serializable]
public class TargetMessageData
{
    public string message;
    public string jsonString;
    public int targetChatId;
}
