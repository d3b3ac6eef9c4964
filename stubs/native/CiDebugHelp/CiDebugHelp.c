/*
 * Stand-in for the product's native CiDebugHelp.dll (built as libCiDebugHelp.so, which Mono loads for
 * DllImport("CiDebugHelp.dll")). Written from its callers (the DiskAid classes of parts 001 and 047, and
 * part 030): it keeps the path of the Torleren.ini file, checks it, and reads the folders and values from it.
 * The folders are the keys BIN, DATA, CONFIG, USER and LOG of the [CtEdit] section. Sections and keys are
 * matched without regard to case; a value is the text after '=' with the surrounding blanks removed.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define SECTION_FOLDERS "CtEdit"

static char iniPath[4096];

/* Before any SetTorlerenIniFilePath the ini is Torleren.ini in the logged-in user's home folder. */
static const char *CurrentIniPath(void)
{
    if (iniPath[0] == '\0')
    {
        const char *home = getenv("HOME");
        snprintf(iniPath, sizeof iniPath, "%s/Torleren.ini", home != NULL ? home : ".");
    }
    return iniPath;
}

/* Copies text into buffer (cut to fit the capacity) and returns the number of characters copied. */
static int CopyOut(const char *text, char *buffer, int capacity)
{
    int length = (int)strlen(text);
    if (buffer == NULL || capacity <= 0)
        return 0;
    if (length >= capacity)
        length = capacity - 1;
    memcpy(buffer, text, (size_t)length);
    buffer[length] = '\0';
    return length;
}

static char *Trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text))
        ++text;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        --end;
    *end = '\0';
    return text;
}

/*
 * Looks up key in section of the ini file. With key NULL it only tells whether the section exists.
 * Returns 1 and the value in value when found, 0 when not, -1 when the file cannot be read.
 */
static int ReadIni(const char *section, const char *key, char *value, size_t size)
{
    char line[4096];
    int inSection = 0;
    FILE *file = fopen(CurrentIniPath(), "r");
    if (file == NULL)
        return -1;
    while (fgets(line, sizeof line, file) != NULL)
    {
        char *text = Trim(line);
        if (*text == ';' || *text == '#' || *text == '\0')
            continue;
        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL)
                *close = '\0';
            inSection = strcasecmp(Trim(text + 1), section) == 0;
            if (inSection && key == NULL)
                break;
            continue;
        }
        if (inSection && key != NULL)
        {
            char *equals = strchr(text, '=');
            if (equals == NULL)
                continue;
            *equals = '\0';
            if (strcasecmp(Trim(text), key) == 0)
            {
                snprintf(value, size, "%s", Trim(equals + 1));
                fclose(file);
                return 1;
            }
        }
    }
    fclose(file);
    return inSection && key == NULL;
}

static int GetFolder(const char *key, char *buffer, int capacity)
{
    char value[4096];
    if (ReadIni(SECTION_FOLDERS, key, value, sizeof value) != 1)
        value[0] = '\0';
    return CopyOut(value, buffer, capacity);
}

/* Nonzero when the ini file can be read and holds the [CtEdit] section with the folders. */
int ValidateTorlerenIniFile(void)
{
    return ReadIni(SECTION_FOLDERS, NULL, NULL, 0) == 1;
}

void SetTorlerenIniFilePath(const char *anIniFilePath)
{
    snprintf(iniPath, sizeof iniPath, "%s", anIniFilePath != NULL ? anIniFilePath : "");
}

int GetTorlerenIniFilePath(char *anIniFilePath, int aCapacity)
{
    return CopyOut(CurrentIniPath(), anIniFilePath, aCapacity);
}

int GetTorlerenBinFolder(char *aFolder, int aCapacity) { return GetFolder("BIN", aFolder, aCapacity); }
int GetTorlerenLogFolder(char *aFolder, int aCapacity) { return GetFolder("LOG", aFolder, aCapacity); }
int GetDataFolder(char *aFolder, int aCapacity) { return GetFolder("DATA", aFolder, aCapacity); }
int GetConfigFolder(char *aFolder, int aCapacity) { return GetFolder("CONFIG", aFolder, aCapacity); }
int GetUserFolder(char *aFolder, int aCapacity) { return GetFolder("USER", aFolder, aCapacity); }

/* Copies the value of aKey in aSection, or aDefaultValue when it is absent; returns its length. */
int TorlerenIniReadValueAsString(const char *aSection, const char *aKey, char *aValue, int aCapacity,
                                 const char *aDefaultValue)
{
    char value[4096];
    if (aSection == NULL || aKey == NULL || ReadIni(aSection, aKey, value, sizeof value) != 1)
        snprintf(value, sizeof value, "%s", aDefaultValue != NULL ? aDefaultValue : "");
    return CopyOut(value, aValue, aCapacity);
}
