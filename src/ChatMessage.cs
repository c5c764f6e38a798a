using System;
using System.Collections.Generic;

// A message of a chat's history; time is "yyyy-MM-dd HH:mm:ss.ffffff".
[Serializable]
public class ChatMessage
{
    public int id;
    public string username;
    public string text;
    public string time;
    public string base64AvatarImage;
    public List<ImageData> base64Images;
    public AnswerMessageData answerMessage;
}
