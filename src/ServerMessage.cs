using System;
using System.Collections.Generic;

// A chat message as the socket relays it.
[Serializable]
public class ServerMessage
{
    public int id;
    public string fromUsername;
    public string message;
    public string base64ImageAvatar;
    public List<ImageData> base64Images;
    public AnswerMessageData answerMessage;
}
