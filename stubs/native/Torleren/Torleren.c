/*
 * Stand-in for the product's native Torleren.dll (built as libTorleren.so, which Mono loads for
 * DllImport("Torleren.dll")). Written from its callers in part 027 (Torleren.PelnoVik.RuntimeConfiguration):
 *  - ini parameters: the Torleren.ini file named at TorlerenConfigInitialise is read and written;
 *    sections and keys are matched without regard to case.
 *  - runtime database: an RDB named NAME is the dBASE III file NAME.DBF in the project folder (the
 *    project path given at initialisation, else [CTEDIT] RUN of the ini), its name matched without
 *    regard to case.
 *  - system configuration: built from the ini. Each section [Type.Cluster.Name] with Type one of
 *    Report, Alarm, Trend, IOServer, DataSource (servers) or Connector is a component, and [Client]
 *    is the client component. Keys: Cpu, Port, Computer (the host name the component runs on; absent
 *    means this computer), NetworkPoints (names listed in [NetworkPoints] name=address) and, for a
 *    connector, Datasources (a comma list). [General] MultiProcess and [LAN] Disable give the flags;
 *    a server section written twice for this computer is a duplicate server.
 * The structures match those declared in 027's Torleren.Runtime.Configuration namespace.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define TEXT 64
typedef struct { char name[TEXT]; char address[TEXT]; } NetworkPoint;
typedef struct { char name[TEXT]; } DatasourceInstance;
typedef struct {
    int kind, serverType, port, cpu, mine;
    char name[TEXT], cluster[TEXT];
    int networkPointCount; NetworkPoint *networkPoints;
    int datasourceCount; DatasourceInstance *datasources;
} Component;
typedef struct {
    int multiProcess, networkingEnabled, duplicateServer;
    int componentCount; Component *components;
    int networkPointCount; NetworkPoint *networkPoints;
} SystemConfiguration;

static char iniPath[4096];
static char projectPath[4096];
static int initialised;

/* ---------- ini file ---------- */

static char *Trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text)) ++text;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1])) --end;
    *end = '\0';
    return text;
}

/* Calls visit(section, key, value, context) for every key (key NULL at a section's start). */
static void ForEachEntry(void (*visit)(const char *, const char *, const char *, void *), void *context)
{
    char line[4096], section[512] = "";
    FILE *file = fopen(iniPath, "r");
    if (file == NULL) return;
    while (fgets(line, sizeof line, file) != NULL)
    {
        char *text = Trim(line), *equals;
        if (*text == ';' || *text == '\0') continue;
        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL) *close = '\0';
            snprintf(section, sizeof section, "%s", Trim(text + 1));
            visit(section, NULL, NULL, context);
        }
        else if ((equals = strchr(text, '=')) != NULL)
        {
            *equals = '\0';
            visit(section, Trim(text), Trim(equals + 1), context);
        }
    }
    fclose(file);
}

typedef struct { const char *section, *key; char value[4096]; int found; } Lookup;

static void FindValue(const char *section, const char *key, const char *value, void *context)
{
    Lookup *lookup = context;
    if (key != NULL && !lookup->found && strcasecmp(section, lookup->section) == 0 && strcasecmp(key, lookup->key) == 0)
    {
        snprintf(lookup->value, sizeof lookup->value, "%s", value);
        lookup->found = 1;
    }
}

static const char *ReadValue(const char *section, const char *key, Lookup *lookup)
{
    lookup->section = section; lookup->key = key; lookup->found = 0;
    ForEachEntry(FindValue, lookup);
    return lookup->found ? lookup->value : NULL;
}

/* Rewrites the ini file with key=data in section (added where missing). */
static void WriteValue(const char *section, const char *key, const char *data)
{
    char line[4096], current[512] = "", *out = NULL;
    size_t size = 0;
    int done = 0;
    FILE *file = fopen(iniPath, "r"), *buffer = open_memstream(&out, &size);
    while (file != NULL && fgets(line, sizeof line, file) != NULL)
    {
        char copy[4096], *text, *equals;
        snprintf(copy, sizeof copy, "%s", line);
        text = Trim(copy);
        if (*text == '[')
        {
            if (!done && strcasecmp(current, section) == 0) { fprintf(buffer, "%s=%s\n", key, data); done = 1; }
            char *close = strchr(text, ']');
            if (close != NULL) *close = '\0';
            snprintf(current, sizeof current, "%s", Trim(text + 1));
        }
        else if (!done && (equals = strchr(text, '=')) != NULL && strcasecmp(current, section) == 0)
        {
            *equals = '\0';
            if (strcasecmp(Trim(text), key) == 0) { fprintf(buffer, "%s=%s\n", key, data); done = 1; continue; }
        }
        fputs(line, buffer);
        if (line[strlen(line) - 1] != '\n') fputc('\n', buffer);
    }
    if (!done && strcasecmp(current, section) == 0) fprintf(buffer, "%s=%s\n", key, data);
    else if (!done) fprintf(buffer, "[%s]\n%s=%s\n", section, key, data);
    if (file != NULL) fclose(file);
    fclose(buffer);
    if ((file = fopen(iniPath, "w")) != NULL) { fwrite(out, 1, size, file); fclose(file); }
    free(out);
}

int IsTorlerenIniInitialised(void) { return initialised; }

void _EnsureIniFileExists(const char *fileName)
{
    FILE *file = fopen(fileName, "a");
    if (file != NULL) fclose(file);
}

unsigned int _GetTorlerenEnvStr(const char *section, const char *key, char *buffer, unsigned int length, const char *data)
{
    Lookup lookup;
    const char *value = ReadValue(section, key, &lookup);
    if (length == 0) return 0;
    snprintf(buffer, length, "%s", value != NULL ? value : data);
    return (unsigned int)strlen(buffer);
}

void _SetTorlerenEnvStr(const char *section, const char *key, const char *data) { WriteValue(section, key, data); }

int _GetTorlerenEnvLong(const char *section, const char *key, int data)
{
    Lookup lookup;
    const char *value = ReadValue(section, key, &lookup);
    char *end;
    long number;
    if (value == NULL) return data;
    number = strtol(value, &end, 0);
    return end == value ? data : (int)number;
}

short _GetTorlerenEnvShort(const char *section, const char *key, short data) { return (short)_GetTorlerenEnvLong(section, key, data); }

int _GetTorlerenEnvLongRange(const char *section, const char *key, int data, int low, int high)
{
    int value = _GetTorlerenEnvLong(section, key, data);
    return value < low || value > high ? data : value;
}

unsigned char _GetTorlerenEnvBoolean(const char *section, const char *key, unsigned char data)
{
    Lookup lookup;
    const char *value = ReadValue(section, key, &lookup);
    if (value == NULL || *value == '\0') return data;
    return strchr("1YyTt", *value) != NULL || strcasecmp(value, "on") == 0;
}

void _SetTorlerenEnvBoolean(const char *section, const char *key, unsigned char data) { WriteValue(section, key, data ? "1" : "0"); }

/* ---------- initialisation ---------- */

int IsTorlerenConfigInitialised(void) { return initialised; }

/* cmdLine is the ini path, alone or as an -i option; project is the project folder (may be empty). */
int TorlerenConfigInitialise(const char *cmdLine, const char *project)
{
    const char *path = cmdLine;
    FILE *file;
    if ((path[0] == '-' || path[0] == '/') && (path[1] == 'i' || path[1] == 'I')) path += 2;
    snprintf(iniPath, sizeof iniPath, "%s", path);
    if (iniPath[0] == '"') { memmove(iniPath, iniPath + 1, strlen(iniPath)); iniPath[strcspn(iniPath, "\"")] = '\0'; }
    snprintf(projectPath, sizeof projectPath, "%s", project);
    if ((file = fopen(iniPath, "r")) == NULL) return 0;
    fclose(file);
    initialised = 1;
    return 1;
}

void TorlerenConfigCleanup(void) { initialised = 0; }

/* ---------- runtime database (dBASE III files) ---------- */

#define MAX_RDB 32
typedef struct { unsigned char *data; long size; int records, headerSize, recordSize, fieldCount, current; } Rdb;
static Rdb rdbs[MAX_RDB];

/* Opens NAME.DBF in folder; the file name is matched without regard to case. */
static FILE *OpenTable(const char *folder, const char *name)
{
    char wanted[4096], path[8192];
    DIR *dir = opendir(folder);
    struct dirent *entry;
    FILE *file = NULL;
    if (dir == NULL) return NULL;
    snprintf(wanted, sizeof wanted, "%s.DBF", name);
    while (file == NULL && (entry = readdir(dir)) != NULL)
        if (strcasecmp(entry->d_name, wanted) == 0)
        {
            snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
            file = fopen(path, "rb");
        }
    closedir(dir);
    return file;
}

short _RdbOpen(const char *name)
{
    char folder[4096];
    Lookup lookup;
    FILE *file;
    short handle;
    Rdb *rdb;
    if (!initialised) return -1;
    snprintf(folder, sizeof folder, "%s", projectPath[0] ? projectPath : (ReadValue("CTEDIT", "RUN", &lookup) ? lookup.value : "."));
    if ((file = OpenTable(folder, name)) == NULL) return -1;
    for (handle = 0; handle < MAX_RDB && rdbs[handle].data != NULL; ++handle) ;
    if (handle == MAX_RDB) { fclose(file); return -1; }
    rdb = &rdbs[handle];
    fseek(file, 0, SEEK_END);
    rdb->size = ftell(file);
    rewind(file);
    rdb->data = malloc(rdb->size + 1);
    if (rdb->size < 32 || fread(rdb->data, 1, rdb->size, file) != (size_t)rdb->size)
    {
        fclose(file); free(rdb->data); rdb->data = NULL; return -1;
    }
    fclose(file);
    rdb->records = rdb->data[4] | rdb->data[5] << 8 | rdb->data[6] << 16 | rdb->data[7] << 24;
    rdb->headerSize = rdb->data[8] | rdb->data[9] << 8;
    rdb->recordSize = rdb->data[10] | rdb->data[11] << 8;
    for (rdb->fieldCount = 0; 32 + 32 * rdb->fieldCount < rdb->headerSize && rdb->data[32 + 32 * rdb->fieldCount] != 0x0D; ++rdb->fieldCount) ;
    rdb->current = -1;
    return handle;
}

static Rdb *GetRdb(short handle) { return handle >= 0 && handle < MAX_RDB && rdbs[handle].data != NULL ? &rdbs[handle] : NULL; }

static unsigned char *Record(Rdb *rdb, int index) { return rdb->data + rdb->headerSize + (long)index * rdb->recordSize; }

/* Moves to the first live record at or after index; 0 when found, -1 at the end. */
static int Seek(Rdb *rdb, int index)
{
    while (index < rdb->records && Record(rdb, index + 1) <= rdb->data + rdb->size && *Record(rdb, index) == '*') ++index;
    if (index >= rdb->records || Record(rdb, index + 1) > rdb->data + rdb->size) return -1;
    rdb->current = index;
    return 0;
}

int _RdbFirstRec(short handle) { Rdb *rdb = GetRdb(handle); return rdb == NULL ? -1 : Seek(rdb, 0); }
int _RdbNextRec(short handle) { Rdb *rdb = GetRdb(handle); return rdb == NULL || rdb->current < 0 ? -1 : Seek(rdb, rdb->current + 1); }

/* The field's text as stored (blank-padded); NULL for an unknown field or no current record. */
char *_RdbGet(short handle, const char *field)
{
    static char value[256];
    Rdb *rdb = GetRdb(handle);
    int i, offset = 1;
    if (rdb == NULL || rdb->current < 0) return NULL;
    for (i = 0; i < rdb->fieldCount; ++i)
    {
        unsigned char *descriptor = rdb->data + 32 + 32 * i;
        int length = descriptor[16];
        if (strlen(field) <= 11 && strncasecmp((char *)descriptor, field, 11) == 0 && (strlen(field) == 11 || descriptor[strlen(field)] == 0))
        {
            memcpy(value, Record(rdb, rdb->current) + offset, length);
            value[length] = '\0';
            return value;
        }
        offset += length;
    }
    return NULL;
}

int _RdbClose(short handle)
{
    Rdb *rdb = GetRdb(handle);
    if (rdb == NULL) return -1;
    free(rdb->data);
    memset(rdb, 0, sizeof *rdb);
    return 0;
}

/* ---------- system configuration ---------- */

static const char *serverTypes[] = { "Report", "Alarm", "Trend", "IOServer", "DataSource" }; /* ServerTypeWrapper 1..5 */

typedef struct { SystemConfiguration *config; char host[256]; } Builder;

static void SplitList(const char *list, void (*add)(const char *, void *), void *context)
{
    char copy[4096], *item, *rest;
    snprintf(copy, sizeof copy, "%s", list);
    for (item = strtok_r(copy, ",", &rest); item != NULL; item = strtok_r(NULL, ",", &rest))
        if (*Trim(item)) add(Trim(item), context);
}

static void AddDatasource(const char *name, void *context)
{
    Component *c = context;
    c->datasources = realloc(c->datasources, sizeof(DatasourceInstance) * (c->datasourceCount + 1));
    snprintf(c->datasources[c->datasourceCount++].name, TEXT, "%s", name);
}

static void AddNetworkPoint(const char *name, void *context)
{
    Component *c = context;
    Lookup lookup;
    c->networkPoints = realloc(c->networkPoints, sizeof(NetworkPoint) * (c->networkPointCount + 1));
    snprintf(c->networkPoints[c->networkPointCount].name, TEXT, "%s", name);
    snprintf(c->networkPoints[c->networkPointCount++].address, TEXT, "%s", ReadValue("NetworkPoints", name, &lookup) ? lookup.value : "");
}

static void AddComponent(const char *section, const char *key, const char *value, void *context)
{
    Builder *builder = context;
    SystemConfiguration *config = builder->config;
    char copy[512], *type, *cluster = "", *name = "";
    int kind = -1, serverType = 0, i;
    Lookup lookup;
    Component *c;
    if (key != NULL)
    {
        if (strcasecmp(section, "NetworkPoints") == 0)
        {
            config->networkPoints = realloc(config->networkPoints, sizeof(NetworkPoint) * (config->networkPointCount + 1));
            snprintf(config->networkPoints[config->networkPointCount].name, TEXT, "%s", key);
            snprintf(config->networkPoints[config->networkPointCount++].address, TEXT, "%s", value);
        }
        return;
    }
    snprintf(copy, sizeof copy, "%s", section);
    type = copy;
    if (strcasecmp(type, "Client") == 0) { kind = 0; name = "Client"; }
    else if ((cluster = strchr(copy, '.')) != NULL && (name = strchr(cluster + 1, '.')) != NULL)
    {
        *cluster++ = '\0'; *name++ = '\0';
        if (strcasecmp(type, "Connector") == 0) kind = 2;
        for (i = 0; i < 5; ++i) if (strcasecmp(type, serverTypes[i]) == 0) { kind = 1; serverType = i + 1; }
    }
    if (kind < 0) return;
    config->components = realloc(config->components, sizeof(Component) * (config->componentCount + 1));
    c = &config->components[config->componentCount++];
    memset(c, 0, sizeof *c);
    c->kind = kind; c->serverType = serverType;
    snprintf(c->name, TEXT, "%s", name);
    snprintf(c->cluster, TEXT, "%s", cluster != NULL ? cluster : "");
    c->cpu = _GetTorlerenEnvLong(section, "Cpu", 0);
    c->port = _GetTorlerenEnvLong(section, "Port", 0);
    c->mine = ReadValue(section, "Computer", &lookup) == NULL || strcasecmp(lookup.value, builder->host) == 0;
    if (ReadValue(section, "NetworkPoints", &lookup)) SplitList(lookup.value, AddNetworkPoint, c);
    if (kind == 2 && ReadValue(section, "Datasources", &lookup)) SplitList(lookup.value, AddDatasource, c);
    for (i = 0; kind == 1 && c->mine && i < config->componentCount - 1; ++i)
    {
        Component *other = &config->components[i];
        if (other->kind == 1 && other->mine && other->serverType == serverType &&
            strcasecmp(other->cluster, c->cluster) == 0 && strcasecmp(other->name, c->name) == 0)
            config->duplicateServer = 1;
    }
}

SystemConfiguration *CreateSystemConfiguration(void)
{
    Builder builder;
    if (!initialised) return NULL;
    builder.config = calloc(1, sizeof(SystemConfiguration));
    gethostname(builder.host, sizeof builder.host);
    ForEachEntry(AddComponent, &builder);
    builder.config->multiProcess = _GetTorlerenEnvBoolean("General", "MultiProcess", 0);
    builder.config->networkingEnabled = !_GetTorlerenEnvBoolean("LAN", "Disable", 0);
    return builder.config;
}

int IsMultiProcess(SystemConfiguration *config) { return config->multiProcess; }
int IsNetworkingEnabled(SystemConfiguration *config) { return config->networkingEnabled; }
int IsMyDuplicateServer(SystemConfiguration *config) { return config != NULL && config->duplicateServer; }

void DeallocateUnusedSingleServerList(SystemConfiguration *config)
{
    int i;
    for (i = 0; i < config->componentCount; ++i)
    {
        free(config->components[i].networkPoints);
        free(config->components[i].datasources);
    }
    free(config->components);
    free(config->networkPoints);
    config->components = NULL; config->networkPoints = NULL;
    config->componentCount = config->networkPointCount = 0;
}

void delete(SystemConfiguration *config, unsigned int size) { (void)size; free(config); }
