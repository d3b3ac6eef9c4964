/*
 * Stand-in for the product's native CtProj.dll (built as libCtProj.so), written from its one caller,
 * the Migration tool (part 001), which names generated roles "P<oid>_Role".
 * GetProjectOID gives a project its object id, computed from the project's folder: the same folder,
 * however written (case, '\' or '/', a closing separator), always gives the same id from 1 to 32767.
 */
#include <ctype.h>
#include <string.h>

short GetProjectOID(const char *sProjectPath)
{
    unsigned long hash = 5381;
    size_t length;
    size_t i;
    if (sProjectPath == NULL)
        return 0;
    length = strlen(sProjectPath);
    while (length > 0 && (sProjectPath[length - 1] == '\\' || sProjectPath[length - 1] == '/'))
        --length;
    for (i = 0; i < length; ++i)
    {
        int c = sProjectPath[i] == '\\' ? '/' : toupper((unsigned char)sProjectPath[i]);
        hash = hash * 33 + (unsigned long)c;
    }
    return (short)(hash % 32767 + 1);
}
