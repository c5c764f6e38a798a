using System;

// The message a reply quotes; username is null when the message is not a reply.
[Serializable]
public struct AnswerMessageData
{
    public string username;
    public string text;
    public string base64ImageAvatar;
}
