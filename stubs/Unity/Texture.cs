// Stand-in for Unity's Texture, Texture2D, TextureFormat, Sprite and GraphicsFormat (engine not rebuilt; see README).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_SRGB }

    public enum TextureCreationFlags { None }
}

namespace UnityEngine
{
    public enum TextureFormat { RGB24, RGBA32, ARGB32, BGRA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
    }

    public class Texture2D : Texture
    {
        // Bottom row first, as Unity keeps them.
        private Color32[] _pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored in this stub and no mip levels are ever kept, whereas Unity builds a
        /// mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Init(width, height, textureFormat, new Color32[width * height]);
        }

        /// <summary>
        /// The format, mipCount and flags are ignored here and the texture is always RGBA32 without
        /// mips; Unity honours all three.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, false) { }

        private void Init(int w, int h, TextureFormat f, Color32[] pixels)
        {
            width = w;
            height = h;
            format = f;
            _pixels = pixels;
        }

        // Out-of-range coordinates repeat, as with the default wrap mode.
        private int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public Color GetPixel(int x, int y) => _pixels[Index(x, y)];

        public void SetPixel(int x, int y, Color color) => _pixels[Index(x, y)] = color;

        public Color[] GetPixels() => Array.ConvertAll(_pixels, c => (Color)c);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    block[row * blockWidth + col] = _pixels[(y + row) * width + x + col];
            return block;
        }

        public void SetPixels(Color[] colors) => SetPixels32(Array.ConvertAll(colors, c => (Color32)c));

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < _pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        /// <summary>
        /// This is empty in this stub because pixels live only in the managed array, while Unity's
        /// Apply uploads pending pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// The stub returns only the single level it keeps, while Unity's raw data also holds every
        /// mip level when the texture has a mip chain.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            var data = new byte[_pixels.Length * n];
            for (int i = 0; i < _pixels.Length; i++)
            {
                Color32 c = _pixels[i];
                int o = i * n;
                switch (format)
                {
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; if (n == 4) data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        // PNG or JPEG only; PNG loads as RGBA32, JPEG as RGB24; false (texture unchanged) on bad data.
        public bool LoadImage(byte[] data)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpg)
                return false;
            try
            {
                using var stream = new MemoryStream(data);
                using var bitmap = new Bitmap(stream);
                int w = bitmap.Width, h = bitmap.Height;
                var pixels = new Color32[w * h];
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var row = new byte[w * 4];
                for (int r = 0; r < h; r++)
                {
                    Marshal.Copy(bits.Scan0 + r * bits.Stride, row, 0, row.Length);
                    for (int x = 0; x < w; x++)
                        pixels[(h - 1 - r) * w + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                }
                bitmap.UnlockBits(bits);
                Init(w, h, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, pixels);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG() => Encode(ImageFormat.Png, PixelFormat.Format32bppArgb, null);

        public byte[] EncodeToJPG(int quality = 75)
        {
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Max(1, Math.Min(100, quality)));
            return Encode(ImageFormat.Jpeg, PixelFormat.Format24bppRgb, parameters);
        }

        // The image's top row is the texture's last row.
        private byte[] Encode(ImageFormat imageFormat, PixelFormat pixelFormat, EncoderParameters parameters)
        {
            int n = pixelFormat == PixelFormat.Format24bppRgb ? 3 : 4;
            using var bitmap = new Bitmap(width, height, pixelFormat);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pixelFormat);
            var row = new byte[width * n];
            for (int r = 0; r < height; r++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[(height - 1 - r) * width + x];
                    row[x * n] = c.b;
                    row[x * n + 1] = c.g;
                    row[x * n + 2] = c.r;
                    if (n == 4)
                        row[x * n + 3] = c.a;
                }
                Marshal.Copy(row, 0, bits.Scan0 + r * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == imageFormat.Guid), parameters);
            return stream.ToArray();
        }
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is dropped and not kept on the sprite in this stub, while Unity stores it as
        /// the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }
}
