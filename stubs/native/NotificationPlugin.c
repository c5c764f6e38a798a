// Stand-in for the NotificationPlugin native plug-in (tray notifications; not rebuilt, see
// README): a notification is printed to standard output as "Notification: <title>: <text>".
#include <stdint.h>
#include <stdio.h>

// Writes a UTF-16 string (the caller marshals with CharSet.Unicode) as UTF-8.
static void put_utf16(const uint16_t *s)
{
    for (; s && *s; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        // n continuation bytes follow a lead byte that carries the rest of the bits.
        int n = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        putchar(n ? (int)((0xFF00u >> (n + 1) & 0xFF) | c >> 6 * n) : (int)c);
        while (n-- > 0)
            putchar((int)(0x80 | (c >> 6 * n & 0x3F)));
    }
}

int Initialize(void *window, const uint16_t *productName)
{
    (void)window;
    (void)productName;
    return 1;
}

void ShowNotification(const uint16_t *title, const uint16_t *text, void *icon)
{
    (void)icon;
    fputs("Notification: ", stdout);
    put_utf16(title);
    fputs(": ", stdout);
    put_utf16(text);
    putchar('\n');
    fflush(stdout);
}

void CleanupNotification(void)
{
}
