/*
 * Stand-in for the natives of part 019 (Torleren.PelnoVik.ZalvoTo), built as libZalvoTo.so, which
 * Mono loads for DllImport("ZalvoTo.dll"); the module's user32.dll calls are mapped here by its
 * .dll.config. Only what its code calls:
 *  - strRscLoad: a string of the product's native string table by number. That table is not in
 *    this tree, so every number gives an empty string.
 *  - MessageBoxA: there is no Windows dialog here; the caption and text are written to standard
 *    error and the box answers IDOK.
 */
#include <stdio.h>

const char *strRscLoad(unsigned int id)
{
    (void)id;
    return "";
}

int MessageBoxA(void *hwnd, const char *text, const char *caption, unsigned int type)
{
    (void)hwnd;
    (void)type;
    fprintf(stderr, "%s: %s\n", caption ? caption : "", text ? text : "");
    return 1; /* IDOK */
}
