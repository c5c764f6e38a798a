using System;

// A friend or group chat in the lists; nameToSend is set only when a friend acceptance goes over
// the socket.
[Serializable]
public class ConversationData
{
    public int idChat;
    public string name;
    public string status;
    public string base64Image;
    public string base64Banner;
    public string nameToSend;
}
