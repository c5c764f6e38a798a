using System;

// A deleted message's index in the chat; the server relays it with IsDelete = "DELETE".
[Serializable]
public class MessageSiblingIndexData
{
    public string IsDelete;
    public int Id;
}
