// Stand-in for Windows' user32.dll clipboard, cursor and window calls (the Windows DLL is not
// rebuilt; see README). The clipboard is one file, $MESSENGER_CLIPBOARD or
// /tmp/messenger-clipboard.dib, holding the CF_DIB data (header + pixels), so UnityClipboard and
// other processes read what was set here.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CF_DIB 8
#define HEADER 16 // kernel32's block header: the size, then the data

static void *cursor;

static const char *clipboard_path(void)
{
    const char *path = getenv("MESSENGER_CLIPBOARD");
    return path && *path ? path : "/tmp/messenger-clipboard.dib";
}

int OpenClipboard(void *owner)
{
    (void)owner;
    return 1;
}

int EmptyClipboard(void)
{
    remove(clipboard_path());
    return 1;
}

// Writes the block to a temporary file and renames it, so a reader never sees half of it. The
// clipboard owns the block afterwards, so it is freed here.
void *SetClipboardData(unsigned int format, void *mem)
{
    if (format != CF_DIB || !mem)
        return NULL;
    size_t size;
    memcpy(&size, mem, sizeof size);
    const char *path = clipboard_path();
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *f = fopen(tmp, "wb");
    if (!f)
        return NULL;
    int ok = fwrite((char *)mem + HEADER, 1, size, f) == size;
    ok = fclose(f) == 0 && ok && rename(tmp, path) == 0;
    if (!ok)
    {
        remove(tmp);
        return NULL;
    }
    free(mem);
    return mem;
}

int CloseClipboard(void)
{
    return 1;
}

void *GetActiveWindow(void)
{
    return (void *)1; // the player's one window
}

// A cursor handle is the cursor's id.
void *LoadCursor(int instance, int name)
{
    (void)instance;
    return (void *)(intptr_t)name;
}

void *SetCursor(void *handle)
{
    void *previous = cursor;
    cursor = handle;
    return previous;
}

void *GetCursor(void)
{
    return cursor;
}
