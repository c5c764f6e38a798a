using System;

// One member of a chat.
[Serializable]
public class MembersGroupData
{
    public string username;
    public string base64Image;
    public string status;
}
