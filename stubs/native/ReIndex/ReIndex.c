/*
 * Stand-in for the product's ReIndex.exe tool, which the Migration tool (part 001) starts after it changed a
 * table:  ReIndex.exe "<ini path>" "<folder><TABLE>" <column>
 * No index files are kept here (the stand-in of the dBASE driver reads tables without them), so it only
 * checks its arguments: exit code 0 when the table <TABLE>.DBF (name matched ignoring case) has the
 * column, 1 for wrong arguments, 2 when the table cannot be read, 3 when the column is missing.
 */
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

int main(int argc, char **argv)
{
    char path[4096];
    char found[4096 + 256];
    char *slash;
    const char *folder;
    const char *base;
    unsigned char descriptor[32];
    DIR *dir;
    struct dirent *entry;
    FILE *file = NULL;
    size_t i;
    if (argc != 4)
    {
        fprintf(stderr, "usage: ReIndex <ini file> <table path> <column>\n");
        return 1;
    }
    snprintf(path, sizeof path, "%s.DBF", argv[2]);
    for (i = 0; path[i] != '\0'; ++i)
        if (path[i] == '\\')
            path[i] = '/';
    slash = strrchr(path, '/');
    base = slash != NULL ? slash + 1 : path;
    folder = slash == NULL ? "." : slash == path ? "/" : (*slash = '\0', path);
    dir = opendir(folder);
    while (dir != NULL && file == NULL && (entry = readdir(dir)) != NULL)
    {
        if (strcasecmp(entry->d_name, base) == 0)
        {
            snprintf(found, sizeof found, "%s/%s", folder, entry->d_name);
            file = fopen(found, "rb");
        }
    }
    if (dir != NULL)
        closedir(dir);
    if (file == NULL || fread(descriptor, 1, 32, file) != 32)
    {
        fprintf(stderr, "ReIndex: cannot read table %s\n", argv[2]);
        return 2;
    }
    while (fread(descriptor, 1, 32, file) == 32 && descriptor[0] != 0x0D)
    {
        descriptor[11] = '\0';
        if (strcasecmp((char *)descriptor, argv[3]) == 0)
        {
            fclose(file);
            return 0;
        }
    }
    fclose(file);
    fprintf(stderr, "ReIndex: table %s has no column %s\n", argv[2], argv[3]);
    return 3;
}
