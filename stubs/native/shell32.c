/* Native stand-in for the Windows shell32.dll calls the add-in makes (built as libshell32.so).
   SHAddToRecentDocs appends the path to a plain recent-documents list in the user's home. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

void SHAddToRecentDocs(unsigned int flags, const uint16_t *path)
{
    const char *home = getenv("HOME");
    char file[4096];
    FILE *f;
    if (path == NULL || home == NULL)
        return;
    snprintf(file, sizeof file, "%s/.valletia-recent-docs", home);
    f = fopen(file, "a");
    if (f == NULL)
        return;
    /* The path arrives as UTF-16; write it as UTF-8. */
    for (; *path; path++)
    {
        unsigned int c = *path;
        if (c < 0x80) fputc(c, f);
        else if (c < 0x800) { fputc(0xC0 | (c >> 6), f); fputc(0x80 | (c & 0x3F), f); }
        else { fputc(0xE0 | (c >> 12), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
    }
    fputc('\n', f);
    fclose(f);
}
