using System;

// Login and register answer; id_user 0 means a wrong pair, with the reason in invalid.
[Serializable]
public class UserData
{
    public int id_user;
    public string username;
    public string path_image;
    public string path_banner;
    public string invalid;
}
