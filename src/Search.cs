using System;

// One user search result; a lone entry with error set means nobody was found.
[Serializable]
public class Search
{
    public string username;
    public string status;
    public string base64Image;
    public string error;
}
