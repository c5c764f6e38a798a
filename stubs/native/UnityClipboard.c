// Stand-in for the UnityClipboard native plug-in (not rebuilt; see README). Open reads the DIB
// that user32's SetClipboardData stored in $MESSENGER_CLIPBOARD (or /tmp/messenger-clipboard.dib):
// a BITMAPINFOHEADER then the pixels. Read gives the pixels as stored (B, G, R[, A]), rows top
// first, without row padding.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int width, height, bits;
static unsigned char *pixels;

static int32_t read32(const unsigned char *p)
{
    return (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24);
}

static unsigned char *read_file(long *size)
{
    const char *path = getenv("MESSENGER_CLIPBOARD");
    FILE *f = fopen(path && *path ? path : "/tmp/messenger-clipboard.dib", "rb");
    if (!f)
        return NULL;
    unsigned char *data = NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0)
    {
        data = malloc(*size);
        if (data && fread(data, 1, *size, f) != (size_t)*size)
        {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    return data;
}

int Open(void)
{
    free(pixels);
    pixels = NULL;
    width = height = bits = 0;
    long size = 0;
    unsigned char *dib = read_file(&size);
    if (!dib)
        return 0;
    int ok = 0;
    int32_t header = size >= 40 ? read32(dib) : 0;
    int32_t w = header >= 40 ? read32(dib + 4) : 0, h = header >= 40 ? read32(dib + 8) : 0;
    int bpp = header >= 40 ? dib[14] | dib[15] << 8 : 0;
    int32_t compression = header >= 40 ? read32(dib + 16) : -1;
    // Uncompressed, or 32-bit with colour masks (after a 40-byte header, three masks follow it).
    long offset = header + (compression == 3 && header == 40 ? 12 : 0);
    if (w > 0 && h != 0 && h != INT32_MIN && (bpp == 24 || bpp == 32) && (compression == 0 || compression == 3))
    {
        long rows = h < 0 ? -(long)h : h, bytes = bpp / 8;
        long stride = ((long)w * bpp + 31) / 32 * 4, row = w * bytes;
        if (offset + stride * rows <= size && (pixels = malloc(row * rows)))
        {
            // A positive height stores the bottom row first.
            for (long y = 0; y < rows; y++)
                memcpy(pixels + y * row, dib + offset + (h > 0 ? rows - 1 - y : y) * stride, row);
            width = w;
            height = (int)rows;
            bits = bpp;
            ok = 1;
        }
    }
    free(dib);
    return ok;
}

int Width(void)
{
    return width;
}

int Height(void)
{
    return height;
}

int BitsPerPixel(void)
{
    return bits;
}

void *Read(void)
{
    return pixels;
}
