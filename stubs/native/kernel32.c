// Stand-in for Windows' kernel32.dll global memory calls (the Windows DLL is not rebuilt; see README).
// A handle points at a 16-byte header holding the block's size; the data follows it, which is how
// user32's SetClipboardData knows how many bytes to store.
#include <stdlib.h>
#include <string.h>

#define HEADER 16

void *GlobalAlloc(unsigned int flags, size_t bytes)
{
    (void)flags;
    char *block = calloc(1, HEADER + bytes);
    if (block)
        memcpy(block, &bytes, sizeof bytes);
    return block;
}

void *GlobalLock(void *mem)
{
    return mem ? (char *)mem + HEADER : NULL;
}

int GlobalUnlock(void *mem)
{
    (void)mem;
    return 0; // no lock count is kept: the block is reported unlocked
}

void *GlobalFree(void *mem)
{
    free(mem);
    return NULL;
}
