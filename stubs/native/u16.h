/* Shared by the native stand-ins: strings cross the C# boundary as UTF-16 (LPWStr), never as
 * wchar_t, which is 4 bytes here. These helpers turn them into UTF-8 for the C library and back. */
#ifndef STUBS_U16_H
#define STUBS_U16_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t u16char;

/* UTF-16 (zero-terminated, may be NULL) -> newly allocated UTF-8; NULL gives "". */
static char *u16_to_utf8(const u16char *s)
{
    size_t n = 0, i = 0, o = 0;
    char *r;
    if (s)
        while (s[n]) n++;
    r = (char *)malloc(n * 3 + 1);
    while (i < n) {
        uint32_t c = s[i++];
        if (c >= 0xD800 && c < 0xDC00 && i < n && s[i] >= 0xDC00 && s[i] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i++] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = (char)(0xC0 | (c >> 6)); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { r[o++] = (char)(0xE0 | (c >> 12)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else { r[o++] = (char)(0xF0 | (c >> 18)); r[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    r[o] = 0;
    return r;
}

/* UTF-8 (may be NULL) -> newly allocated zero-terminated UTF-16; NULL gives "". */
static u16char *utf8_to_u16(const char *s)
{
    size_t n = s ? strlen(s) : 0, i = 0, o = 0;
    u16char *r = (u16char *)malloc((n + 1) * sizeof(u16char) * 2);
    while (i < n) {
        unsigned char b = (unsigned char)s[i];
        uint32_t c;
        int extra;
        if (b < 0x80) { c = b; extra = 0; }
        else if ((b & 0xE0) == 0xC0) { c = b & 0x1F; extra = 1; }
        else if ((b & 0xF0) == 0xE0) { c = b & 0x0F; extra = 2; }
        else { c = b & 0x07; extra = 3; }
        i++;
        while (extra-- > 0 && i < n) c = (c << 6) | ((unsigned char)s[i++] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; r[o++] = (u16char)(0xD800 + (c >> 10)); r[o++] = (u16char)(0xDC00 + (c & 0x3FF)); }
        else r[o++] = (u16char)c;
    }
    r[o] = 0;
    return r;
}

#endif
