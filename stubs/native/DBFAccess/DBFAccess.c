/*
 * Stand-in for the product's native DBFAccess.dll (built as libDBFAccess.so), written from its caller,
 * MenuConfiguration in part 001: opens dBASE III (.DBF) files, reads records field by field, appends
 * records and writes fields by name. Handles are 1 to the count given to dbaInit. Every call returns 0 on
 * success. A path may use '\' separators, and its file name is found without regard to case.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define DBA_OK 0
#define DBA_ERROR 1

typedef struct
{
    char name[11];
    char type;
    int length;
    int offset;
} Field;

typedef struct
{
    FILE *file;
    int fieldCount;
    Field *fields;
    int headerLength;
    int recordLength;
    int64_t recordCount;
    int64_t current;          /* 1-based number of the record in the buffer, 0 for none */
    unsigned char *record;
    char **values;            /* the fields of the record read last, each ending in '\0' */
} Table;

static Table *tables;
static short tableCount;

static Table *Get(short hFile)
{
    if (tables == NULL || hFile < 1 || hFile > tableCount || tables[hFile - 1].file == NULL)
        return NULL;
    return &tables[hFile - 1];
}

/* Opens path for update; '\' becomes '/', and the file name is matched ignoring case. */
static FILE *OpenFile(const char *name)
{
    char path[4096];
    char *slash;
    const char *base;
    DIR *dir;
    struct dirent *entry;
    FILE *file = NULL;
    size_t i;
    snprintf(path, sizeof path, "%s", name);
    for (i = 0; path[i] != '\0'; ++i)
        if (path[i] == '\\')
            path[i] = '/';
    slash = strrchr(path, '/');
    base = slash != NULL ? slash + 1 : path;
    dir = opendir(slash == path ? "/" : slash != NULL ? (*slash = '\0', path) : ".");
    if (dir == NULL)
        return NULL;
    while (file == NULL && (entry = readdir(dir)) != NULL)
    {
        if (strcasecmp(entry->d_name, base) == 0)
        {
            char found[4096 + 256];
            snprintf(found, sizeof found, "%s/%s", slash != NULL ? (slash == path ? "" : path) : ".", entry->d_name);
            file = fopen(found, "r+b");
        }
    }
    closedir(dir);
    return file;
}

static uint32_t Little(const unsigned char *bytes, int count)
{
    uint32_t value = 0;
    while (count-- > 0)
        value = (value << 8) | bytes[count];
    return value;
}

static int WriteRecordCount(Table *table)
{
    unsigned char count[4];
    int i;
    for (i = 0; i < 4; ++i)
        count[i] = (unsigned char)((uint64_t)table->recordCount >> (8 * i));
    return fseek(table->file, 4, SEEK_SET) == 0 && fwrite(count, 1, 4, table->file) == 4;
}

static int WriteCurrent(Table *table)
{
    long position = table->headerLength + (long)(table->current - 1) * table->recordLength;
    return fseek(table->file, position, SEEK_SET) == 0
        && fwrite(table->record, 1, (size_t)table->recordLength, table->file) == (size_t)table->recordLength
        && fflush(table->file) == 0;
}

short dbaInit(short handles, int ansiToOem)
{
    (void)ansiToOem;
    if (tables != NULL || handles < 1)
        return DBA_ERROR;
    tables = calloc((size_t)handles, sizeof(Table));
    tableCount = handles;
    return tables != NULL ? DBA_OK : DBA_ERROR;
}

short dbaClose(short hFile)
{
    Table *table = Get(hFile);
    int i;
    if (table == NULL)
        return DBA_ERROR;
    fclose(table->file);
    for (i = 0; i < table->fieldCount; ++i)
        free(table->values[i]);
    free(table->values);
    free(table->fields);
    free(table->record);
    memset(table, 0, sizeof *table);
    return DBA_OK;
}

void dbaExit(void)
{
    short h;
    for (h = 1; tables != NULL && h <= tableCount; ++h)
        dbaClose(h);
    free(tables);
    tables = NULL;
    tableCount = 0;
}

short dbaOpen(const char *name, short *hFile, short mode)
{
    unsigned char header[32];
    unsigned char descriptor[32];
    Table *table = NULL;
    short h;
    int offset = 1;
    (void)mode;
    for (h = 1; tables != NULL && h <= tableCount && table == NULL; ++h)
        if (tables[h - 1].file == NULL)
            table = &tables[h - 1];
    if (table == NULL || name == NULL || (table->file = OpenFile(name)) == NULL)
        return DBA_ERROR;
    *hFile = (short)(table - tables + 1);
    if (fread(header, 1, 32, table->file) != 32 || (header[0] & 0x07) != 0x03)
    {
        dbaClose(*hFile);
        return DBA_ERROR;
    }
    table->recordCount = Little(header + 4, 4);
    table->headerLength = (int)Little(header + 8, 2);
    table->recordLength = (int)Little(header + 10, 2);
    table->fields = calloc((size_t)(table->headerLength / 32), sizeof(Field));
    while (fread(descriptor, 1, 32, table->file) == 32 && descriptor[0] != 0x0D)
    {
        Field *field = &table->fields[table->fieldCount++];
        memcpy(field->name, descriptor, 10);
        field->type = (char)descriptor[11];
        field->length = descriptor[16];
        field->offset = offset;
        offset += field->length;
    }
    table->record = calloc(1, (size_t)table->recordLength);
    table->values = calloc((size_t)table->fieldCount + 1, sizeof(char *));
    return DBA_OK;
}

short dbaSize(short hFile, int64_t *nRecords)
{
    Table *table = Get(hFile);
    if (table == NULL)
        return DBA_ERROR;
    *nRecords = table->recordCount;
    return DBA_OK;
}

/* Reads record recNo (from 1); a record marked deleted is not read. */
short dbaReadRec(short hFile, int64_t recNo)
{
    Table *table = Get(hFile);
    int i;
    if (table == NULL || recNo < 1 || recNo > table->recordCount
        || fseek(table->file, table->headerLength + (long)(recNo - 1) * table->recordLength, SEEK_SET) != 0
        || fread(table->record, 1, (size_t)table->recordLength, table->file) != (size_t)table->recordLength
        || table->record[0] == '*')
        return DBA_ERROR;
    table->current = recNo;
    for (i = 0; i < table->fieldCount; ++i)
    {
        Field *field = &table->fields[i];
        free(table->values[i]);
        table->values[i] = malloc((size_t)field->length + 1);
        memcpy(table->values[i], table->record + field->offset, (size_t)field->length);
        table->values[i][field->length] = '\0';
    }
    return DBA_OK;
}

/* Hands out the fields of the record read last, in the order of the table's fields. */
short dbaGetFieldPtrs(short hFile, void **fieldArray, int arrayLength)
{
    Table *table = Get(hFile);
    int i;
    if (table == NULL || table->current == 0 || table->values[0] == NULL || arrayLength > table->fieldCount)
        return DBA_ERROR;
    for (i = 0; i < arrayLength; ++i)
        fieldArray[i] = table->values[i];
    return DBA_OK;
}

/* Adds a blank record at the end of the file; it becomes the record that dbaFldNameSetData writes. */
short dbaAppendRec(short hFile)
{
    Table *table = Get(hFile);
    unsigned char end = 0x1A;
    if (table == NULL)
        return DBA_ERROR;
    memset(table->record, ' ', (size_t)table->recordLength);
    table->current = ++table->recordCount;
    if (!WriteCurrent(table) || fwrite(&end, 1, 1, table->file) != 1 || !WriteRecordCount(table)
        || fflush(table->file) != 0)
        return DBA_ERROR;
    return DBA_OK;
}

/* Writes data into the named field of the current record: text from the left, numbers to the right. */
short dbaFldNameSetData(short hFile, const char *sField, const char *data)
{
    Table *table = Get(hFile);
    Field *field = NULL;
    size_t length;
    int i;
    if (table == NULL || table->current == 0 || sField == NULL)
        return DBA_ERROR;
    for (i = 0; i < table->fieldCount && field == NULL; ++i)
        if (strcasecmp(table->fields[i].name, sField) == 0)
            field = &table->fields[i];
    if (field == NULL)
        return DBA_ERROR;
    length = data != NULL ? strlen(data) : 0;
    if (length > (size_t)field->length)
        length = (size_t)field->length;
    memset(table->record + field->offset, ' ', (size_t)field->length);
    memcpy(table->record + field->offset + (field->type == 'N' || field->type == 'F' ? field->length - length : 0),
           data, length);
    return WriteCurrent(table) ? DBA_OK : DBA_ERROR;
}
