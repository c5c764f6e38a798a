/*
 * Copies the image shown in Image to the Windows clipboard as a 32-bit device-independent bitmap
 * when Button is clicked, then shows a short confirmation box at PointMessageBox. Copy converts
 * the sprite's texture to BGRA pixels and puts the 40-byte header from CreateBitmapInfoHeader in
 * front of them. It then hands the block to the clipboard through user32 and kernel32 calls. The
 * pointer handlers track hovering in IsEnter.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class CopyImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Serializable]
    public enum BitmapCompression : uint
    {
        BI_RGB = 0x0000,
        BI_RLE8 = 0x0001,
        BI_RLE4 = 0x0002,
        BI_BITFIELDS = 0x0003,
        BI_JPEG = 0x0004,
        BI_PNG = 0x0005
    }

    [Serializable]
    public struct BITMAPINFO
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public BitmapCompression biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    const uint CF_DIB = 8;
    const uint GMEM_MOVEABLE = 0x0002;

    [DllImport("user32.dll")]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll")]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll")]
    private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

    [DllImport("user32.dll")]
    private static extern bool CloseClipboard();

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32.dll")]
    private static extern bool GlobalUnlock(IntPtr hMem);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalFree(IntPtr hMem);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

    /// <summary>
    /// True while the pointer is over this element; on exit it stays true only if G.AnotherAction's
    /// game object is active.
    /// </summary>
    public bool IsEnter { get; private set; }

    public Image Image;
    public Button Button;
    public Transform PointMessageBox;

    private void Start()
    {
        if (Button != null)
        {
            Button.onClick.AddListener(OnCopy);
        }
    }

    public void OnCopy()
    {
        StartCoroutine(Copy());
    }

    public IEnumerator Copy()
    {
        yield return new WaitForSeconds(0.1f);

        // The whole texture is copied, not only the sprite's rect, and GetPixels32 needs the
        // texture to be readable.
        Texture2D tex = Image.sprite.texture;
        
        // BGRA32 makes the raw data come out as blue, green, red and alpha bytes, which is the
        // order a 32-bit DIB expects.
        Texture2D copyTexture = new Texture2D(tex.width, tex.height, TextureFormat.BGRA32, false);
        
        Color32[] pixels = tex.GetPixels32();
        copyTexture.SetPixels32(pixels);
        
        copyTexture.Apply();

        // Unity stores rows bottom-up, and a positive height in the header also means bottom-up
        // rows, so the pixels need no flipping. Worked: a 256 by 128 image gives 131072 pixel
        // bytes plus 40 header bytes, 131112 in all.
        byte[] bitmapInfoHeader = CreateBitmapInfoHeader(copyTexture.width, copyTexture.height);
        byte[] data = copyTexture.GetRawTextureData();
        Destroy(copyTexture);

        // SetClipboardData takes a movable global block; it is locked only while the header and
        // pixels are copied in.
        IntPtr hGlobal = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)(bitmapInfoHeader.Length + data.Length));
        IntPtr ptr = GlobalLock(hGlobal);
        Marshal.Copy(bitmapInfoHeader, 0, ptr, bitmapInfoHeader.Length);
        Marshal.Copy(data, 0, ptr + bitmapInfoHeader.Length, data.Length);
        GlobalUnlock(hGlobal);

        if (OpenClipboard(IntPtr.Zero))
        {
            EmptyClipboard();
            // Once set, the clipboard owns hGlobal, so this method frees it only on the failure
            // branch below.
            SetClipboardData(CF_DIB, hGlobal);
            CloseClipboard();

            if (PointMessageBox != null)
            {
                GameObject message = MessageBox.Show("Изображение скопировано!", CanvasLink.Transform,
                    PointMessageBox.position);
                Destroy(message, 2f);
            }
        }
        else
        {
            Debug.LogError("Failed to open clipboard");
            GlobalFree(hGlobal);
        }
    }

    private byte[] CreateBitmapInfoHeader(int width, int height)
    {
        // BinaryWriter writes the fixed 40-byte header little-endian: three ints (12 bytes), two
        // shorts (4 bytes), then six four-byte fields (24 bytes), 12 + 4 + 24 = 40.
        byte[] header = new byte[40];
        using (MemoryStream ms = new MemoryStream(header))
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            writer.Write(40); // biSize
            writer.Write(width); // biWidth
            writer.Write(height); // biHeight
            writer.Write((short)1); // biPlanes
            writer.Write((short)32); // biBitCount
            // Uncompressed RGB, so biSizeImage may stay zero.
            writer.Write((uint)BitmapCompression.BI_RGB); // biCompression
            writer.Write(0); // biSizeImage
            writer.Write(0); // biXPelsPerMeter
            writer.Write(0); // biYPelsPerMeter
            writer.Write(0); // biClrUsed
            writer.Write(0); // biClrImportant
        }

        return header;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        IsEnter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsEnter = G.AnotherAction.gameObject.activeSelf;
    }
}
