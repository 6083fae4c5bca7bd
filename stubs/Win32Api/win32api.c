/* Stand-in for the two Windows API functions the Zoo editor (006) calls through DllImport:
   shell32.dll CommandLineToArgvW and kernel32.dll GetShortPathName. Mono maps those DLL names to
   this library (Talvotra.Manager.ZooEditor.dll.config). */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* Splits a UTF-16 command line as Windows does: the program name ends at the first blank
   (or its closing quote); in the other arguments 2n backslashes before a quote give n backslashes
   and the quote opens or closes quoting, 2n+1 give n backslashes and a literal quote, and "" inside
   quotes gives a literal quote. The pointers and the strings are one block freed by the caller. */
wchar16 **CommandLineToArgvW(const wchar16 *cmd, int *argc)
{
    size_t len = 0;
    while (cmd[len]) len++;
    size_t maxargs = len / 2 + 2;
    wchar16 **argv = malloc(maxargs * sizeof(wchar16 *) + (len + maxargs) * sizeof(wchar16));
    if (!argv) return NULL;
    wchar16 *out = (wchar16 *)(argv + maxargs);
    const wchar16 *p = cmd;
    int n = 0;

    argv[n++] = out;
    if (*p == '"') {
        for (p++; *p && *p != '"'; p++) *out++ = *p;
        if (*p) p++;
    } else {
        for (; *p && *p != ' ' && *p != '\t'; p++) *out++ = *p;
    }
    *out++ = 0;

    for (;;) {
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        argv[n++] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\') {
                int slashes = 0;
                while (*p == '\\') { slashes++; p++; }
                if (*p == '"') {
                    for (int i = 0; i < slashes / 2; i++) *out++ = '\\';
                    if (slashes % 2) { *out++ = '"'; p++; }
                } else {
                    for (int i = 0; i < slashes; i++) *out++ = '\\';
                }
            } else if (*p == '"') {
                p++;
                if (quoted && *p == '"') { *out++ = '"'; p++; }
                else quoted = !quoted;
            } else {
                *out++ = *p++;
            }
        }
        *out++ = 0;
    }
    *argc = n;
    return argv;
}

/* There are no short names here: the path itself, if it exists. Returns its length, or 0. */
int GetShortPathName(const char *path, char *shortPath, int size)
{
    if (!path || access(path, F_OK) != 0) return 0;
    int len = (int)strlen(path);
    if (len >= size) return len + 1;
    memcpy(shortPath, path, len + 1);
    return len;
}
