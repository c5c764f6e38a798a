using System;

// A pending friend request; Type is "incoming" or "outgoing", State "Online" or "Offline".
[Serializable]
public class FriendRequestData
{
    public string Username;
    public string Type;
    public string State;
    public string base64Image;
}
