using System;

// One image of a message; resolution is "WxH".
[Serializable]
public class ImageData
{
    public string base64Image;
    public string resolution;
}
