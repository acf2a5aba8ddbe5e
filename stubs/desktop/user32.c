/* Stand-in for the Windows shell's user32.dll (the desktop is a host that can't be had here).
 * Mono loads it as libuser32.so for DllImport("user32.dll"). SystemParametersInfo records the
 * wallpaper that it is handed (SPI_SETDESKWALLPAPER) by writing the path into the file named by
 * the environment variable PHOTOSTACKER_WALLPAPER_FILE (default ~/.photostacker-wallpaper),
 * so a run can see which picture became the desktop. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPI_SETDESKWALLPAPER 0x0014

static int record_wallpaper(const char *path)
{
    char name[4096];
    const char *file = getenv("PHOTOSTACKER_WALLPAPER_FILE");
    FILE *out;
    if (file == NULL || file[0] == '\0') {
        const char *home = getenv("HOME");
        snprintf(name, sizeof name, "%s/.photostacker-wallpaper", home ? home : ".");
        file = name;
    }
    out = fopen(file, "w");
    if (out == NULL)
        return 0;
    fprintf(out, "%s\n", path ? path : "");
    fclose(out);
    return 1;
}

/* Mono hands a CharSet.Auto string to this entry as UTF-8. */
int SystemParametersInfo(unsigned int action, unsigned int param, const char *value, unsigned int winIni)
{
    if (action != SPI_SETDESKWALLPAPER)
        return 0;
    return record_wallpaper(value);
}

int SystemParametersInfoA(unsigned int action, unsigned int param, const char *value, unsigned int winIni)
{
    return SystemParametersInfo(action, param, value, winIni);
}

/* The wide entry takes UTF-16; the path is narrowed to UTF-8 before it is written. */
int SystemParametersInfoW(unsigned int action, unsigned int param, const unsigned short *value, unsigned int winIni)
{
    char path[4096];
    size_t n = 0;
    while (value != NULL && value[0] != 0 && n + 4 < sizeof path) {
        unsigned int c = *value++;
        if (c >= 0xD800 && c <= 0xDBFF && *value >= 0xDC00 && *value <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (*value++ - 0xDC00);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xC0 | (c >> 6)); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { path[n++] = (char)(0xE0 | (c >> 12)); path[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else { path[n++] = (char)(0xF0 | (c >> 18)); path[n++] = (char)(0x80 | ((c >> 12) & 0x3F)); path[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    path[n] = '\0';
    if (action != SPI_SETDESKWALLPAPER)
        return 0;
    return record_wallpaper(path);
}
