/*
 * Returns a texture's pixel size, or logs an error and returns (0,0) for a null texture.
 */
using UnityEngine;

public class ImageSizeFromTexture
{
    public static Vector2Int Get(Texture2D texture)
    {
        if (texture != null)
        {
            return new Vector2Int(texture.width, texture.height);
        }
        else
        {
            Debug.LogError("Texture is null!");
            return Vector2Int.zero;
        }
    }
}
