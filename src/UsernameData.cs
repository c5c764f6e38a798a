using System;

// Names the user of a socket connection.
[Serializable]
public class UsernameData
{
    public string username;
    public int userId;
}
