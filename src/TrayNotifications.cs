/*
 * Shows desktop tray notifications through a native plugin. Outside the editor, Start initializes
 * the plugin with the active window handle. Show converts a sprite's texture into an icon handle
 * and passes it with the title and text, and quitting the application cleans the plugin up.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using UnityEngine;
using Color = UnityEngine.Color;

public class TrayNotifications : MonoBehaviour
{
    [DllImport("NotificationPlugin", CharSet = CharSet.Unicode, EntryPoint = "Initialize")]
    private static extern bool Initialize(System.IntPtr hwnd, string productName);

    [DllImport("NotificationPlugin", CharSet = CharSet.Unicode, EntryPoint = "ShowNotification")]
    private static extern void ShowNotification(string title, string text, System.IntPtr icon);

    [DllImport("NotificationPlugin", EntryPoint = "CleanupNotification")]
    private static extern void CleanupNotification();

    [DllImport("user32.dll")]
    private static extern System.IntPtr GetActiveWindow();

    private void Start()
    {
        if (!Application.isEditor)
        {
            Initialize(GetActiveWindow(), "Voice Hub");
        }
    }
    
    public static void Show(string title, string text, Sprite sprite)
    {
        var icon = ConvertTextureToIcon(sprite.texture);

        ShowNotification(title, text, icon);
    }
    
    private static System.IntPtr ConvertTextureToIcon(Texture2D texture)
    {
        // GetPixel is called for every pixel, so the texture must be readable.
        using var iconBitmap = new Bitmap(texture.width, texture.height);

        var maskCenterX = iconBitmap.Width / 2;
        var maskCenterY = iconBitmap.Height / 2;
        const double maskShrinkage = 0.99;
        // The circle's radius is 0.99 of half the width, and only the width is used. A 64x64
        // texture gives center (32,32) and radius 31.68.
        var maskRadius = maskCenterX * maskShrinkage;

        for (var i = 0; i < texture.height; i++)
        {
            // Unity textures start at the bottom row and bitmaps start at the top, so bitmap row i
            // reads texture row height-1-i.
            var inverted_i = texture.height - 1 - i;
            for (var j = 0; j < texture.width; j++)
            {
                if (System.Math.Pow(j - maskCenterX, 2) + System.Math.Pow(i - maskCenterY, 2) < System.Math.Pow(maskRadius, 2))
                {
                    var sampledColor = (Color32)texture.GetPixel(j, inverted_i);
                    iconBitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(sampledColor.a, sampledColor.r, sampledColor.g, sampledColor.b));
                }
                else
                {
                    // Pixels outside the circle become fully transparent, which gives a round
                    // icon. For example, corner (0,0) has 32²+32²=2048, which exceeds
                    // 31.68²≈1003.6.
                    iconBitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(0, 255, 255, 255));
                }
            }
        }
        return iconBitmap.GetHicon();
    }
    private void OnApplicationQuit()
    {
        if (!Application.isEditor)
        {
            CleanupNotification();
        }
    }
}
