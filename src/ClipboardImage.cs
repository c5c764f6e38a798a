/*
 * Copies the clipboard image, read through the native UnityClipboard plugin, into a new sRGB RGBA
 * Texture2D. Open must succeed first; Width, Height, BitsPerPixel and Read then describe one raw
 * pixel buffer, which is copied into managed memory and converted pixel by pixel. Returns null
 * when opening fails or either dimension is not positive.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

public class ClipboardImage : MonoBehaviour
{
    [DllImport("UnityClipboard")]
    private static extern bool Open();

    [DllImport("UnityClipboard")]
    private static extern int Width();

    [DllImport("UnityClipboard")]
    private static extern int Height();

    [DllImport("UnityClipboard")]
    private static extern int BitsPerPixel();

    [DllImport("UnityClipboard")]
    private static extern IntPtr Read();

    public static Texture2D GetTexture()
    {
        if (!Open())
            return null;

        int width = Width();
        int height = Height();
        // Integer division: 32 bits give 4 bytes and 24 give 3; 16 give 2, which leaves every
        // pixel opaque black below.
        int bytesPerPixel = BitsPerPixel() / 8;
        IntPtr datas = Read();

        if (width <= 0 || height <= 0)
        {
            return null;
        }

        Texture2D texture = new Texture2D(width, height, GraphicsFormat.R8G8B8A8_SRGB, 0, TextureCreationFlags.None);

        byte[] buffer = new byte[width * height * bytesPerPixel];
        Marshal.Copy(datas, buffer, 0, width * height * bytesPerPixel);

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Rows are packed with no padding: pixel (2,1) in a 10-wide, 4-byte image starts
                // at (1*10+2)*4 = 48.
                int off = (y * width + x) * bytesPerPixel;

                byte r = 0, g = 0, b = 0, a = 255;

                if (bytesPerPixel >= 3)
                {
                    // Source bytes are in blue, green, red order.
                    b = buffer[off];
                    g = buffer[off + 1];
                    r = buffer[off + 2];
                }
                if (bytesPerPixel == 4)
                {
                    a = buffer[off + 3];
                }
                // Buffer row y goes to texture row height-1-y, flipping vertically: with height
                // 100, row 0 lands on row 99.
                texture.SetPixel(x, height - 1 - y, new Color32(r, g, b, a));
            }
        }
        texture.Apply();
        return texture;
    }
}
