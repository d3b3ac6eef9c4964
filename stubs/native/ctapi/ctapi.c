/*
 * Stand-in for the CTAPI client DLL (ctapi.dll, built as libctapi.so, which Mono loads for
 * DllImport("ctapi.dll")) and for the runtime it talks to. Written from its callers in parts 018
 * (JaldeMex.CTAPIWrapper) and 023 (JaldeMex.TimeSchedulerControls).
 *  - The runtime is a state file named by the environment variable CTAPI_RUNTIME: tab-separated
 *    tables, each a line "[NAME]", a line of column names and one line per record. ctOpen loads it
 *    (no file: the connection is refused); Cicode calls that change equipment or schedules write it
 *    back.
 *  - ctFindFirstEx/ctFindNext/ctGetProperty/ctFindClose read a table, keeping the records that match
 *    the filter (FIELD=value or FIELD="value", several separated by blanks) and the cluster (when the
 *    table has a CLUSTER column). The table "SCHEDULE","Config",start,seconds lists the schedule items
 *    (table SCHEDULE) with an occurrence in the range; "SCHEDULE","Runtime",resource,start,seconds
 *    lists every occurrence in the range of the resource's items and its parents' (INHERITED 1).
 *    Occurrences are expanded for the frequencies Secondly to Weekly; the others give their first.
 *  - ctCicode runs UserInfo, EquipGetProperty/EquipSetProperty (EQUIP columns; a state must be one of
 *    the equipment's EQUIPSTATE records when it has any), ScheduleItemAdd/SetRepeat/Modify/Delete and
 *    ServerGetProperty of the Report server (RDBMemTime: Unix seconds the tables were loaded at,
 *    SchedulingDiskTime: file time the schedules were last written at).
 * Times are file times (100 ns since 1601, UTC). Errors go out through errno, which Mono hands on as
 * the last Win32 error; CT errors carry bit 29 with the CT error number below it.
 */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define CT_ERROR(n) (0x20000000 | (n))
#define CT_ERROR_OBJECT_NOT_FOUND 1
#define CT_ERROR_NO_RECORDS_OR_TABLES 2
#define ERROR_INVALID_FUNCTION 1
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_CONNECTION_REFUSED 1225
#define MAX_TABLES 32
#define MAX_COLS 32
#define MAX_FINDS 64
#define MAX_ARGS 16
#define TICKS 10000000LL
#define EPOCH_1970 11644473600LL

typedef struct { char name[64]; int ncols, nrows; char *cols[MAX_COLS]; char **cells; } table_t;
typedef struct { char path[4096], user[256]; table_t tables[MAX_TABLES]; int ntables; long long rdbMemTime, schedDiskTime; } runtime_t;
typedef struct { int used, row; table_t result; } find_t;

static find_t finds[MAX_FINDS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static const char *SCHEDULE_COLS = "ID\tEQUIPMENT\tSTATE\tSTART\tEND\tDESC\tFREQ\tINTERVAL\tWEEKDAY\tWEEKDAYMASK\tMAXREC\tRECUNTIL\tDAYORD\tDAY\tMONTH\tSPECIALINC\tGROUPIDS\tCLUSTER";

static char *dup_n(const char *s, size_t n) { char *d = malloc(n + 1); memcpy(d, s, n); d[n] = 0; return d; }
static int col_index(const table_t *t, const char *name)
{
    for (int c = 0; c < t->ncols; c++) if (!strcasecmp(t->cols[c], name)) return c;
    return -1;
}
static const char *cell(const table_t *t, int r, const char *name)
{
    int c = col_index(t, name);
    return c < 0 ? "" : t->cells[r * t->ncols + c];
}
static long long num(const table_t *t, int r, const char *name) { return atoll(cell(t, r, name)); }
static void set_cell(table_t *t, int r, const char *name, const char *value)
{
    int c = col_index(t, name);
    if (c >= 0) { free(t->cells[r * t->ncols + c]); t->cells[r * t->ncols + c] = strdup(value); }
}
/* Splits text at tabs into at most max fields (pointers into a fresh copy kept by the caller). */
static int split_tabs(char *line, char **out, int max)
{
    int n = 0;
    for (char *p = line; n < max; ) { out[n++] = p; p = strchr(p, '\t'); if (!p) break; *p++ = 0; }
    return n;
}
static void set_columns(table_t *t, const char *header)
{
    char *copy = strdup(header), *f[MAX_COLS];
    t->ncols = split_tabs(copy, f, MAX_COLS);
    for (int c = 0; c < t->ncols; c++) t->cols[c] = strdup(f[c]);
    free(copy);
}
static int add_row(table_t *t, char **values, int n)
{
    t->cells = realloc(t->cells, sizeof(char *) * (size_t)(t->nrows + 1) * (size_t)t->ncols);
    for (int c = 0; c < t->ncols; c++) t->cells[t->nrows * t->ncols + c] = strdup(c < n ? values[c] : "");
    return t->nrows++;
}
static void delete_row(table_t *t, int r)
{
    for (int c = 0; c < t->ncols; c++) free(t->cells[r * t->ncols + c]);
    memmove(t->cells + r * t->ncols, t->cells + (r + 1) * t->ncols, sizeof(char *) * (size_t)(t->nrows - r - 1) * (size_t)t->ncols);
    t->nrows--;
}
static void free_table(table_t *t)
{
    for (int i = 0; i < t->nrows * t->ncols; i++) free(t->cells[i]);
    for (int c = 0; c < t->ncols; c++) free(t->cols[c]);
    free(t->cells);
    memset(t, 0, sizeof *t);
}
static table_t *get_table(runtime_t *rt, const char *name)
{
    for (int i = 0; i < rt->ntables; i++) if (!strcasecmp(rt->tables[i].name, name)) return &rt->tables[i];
    return NULL;
}
static table_t *new_table(runtime_t *rt, const char *name, const char *header)
{
    table_t *t = &rt->tables[rt->ntables++];
    snprintf(t->name, sizeof t->name, "%s", name);
    if (header) set_columns(t, header);
    return t;
}

static long long now_filetime(void) { return ((long long)time(NULL) + EPOCH_1970) * TICKS; }
static long long file_mtime(const char *path)
{
    struct stat st;
    return stat(path, &st) ? 0 : ((long long)st.st_mtime + EPOCH_1970) * TICKS;
}
static int load(runtime_t *rt, const char *path)
{
    FILE *f = fopen(path, "r");
    char line[8192], *v[MAX_COLS];
    table_t *t = NULL;
    int header = 0;
    if (!f) return 0;
    snprintf(rt->path, sizeof rt->path, "%s", path);
    while (fgets(line, sizeof line, f))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0] || line[0] == '#') continue;
        if (line[0] == '[' && rt->ntables < MAX_TABLES)
        {
            line[strcspn(line, "]")] = 0;
            t = new_table(rt, line + 1, NULL);
            header = 1;
        }
        else if (t && header) { set_columns(t, line); header = 0; }
        else if (t) add_row(t, v, split_tabs(line, v, MAX_COLS));
    }
    fclose(f);
    rt->rdbMemTime = (long long)time(NULL);
    rt->schedDiskTime = file_mtime(path);
    return 1;
}
static void save(runtime_t *rt)
{
    FILE *f = fopen(rt->path, "w");
    if (!f) return;
    for (int i = 0; i < rt->ntables; i++)
    {
        table_t *t = &rt->tables[i];
        fprintf(f, "[%s]\n", t->name);
        for (int c = 0; c < t->ncols; c++) fprintf(f, "%s%s", c ? "\t" : "", t->cols[c]);
        fputc('\n', f);
        for (int r = 0; r < t->nrows; r++)
        {
            for (int c = 0; c < t->ncols; c++) fprintf(f, "%s%s", c ? "\t" : "", t->cells[r * t->ncols + c]);
            fputc('\n', f);
        }
    }
    fclose(f);
}

/* Reads the arguments of a list such as "a","b",12 (quoted with ^ as escape, or bare) up to end or ')'. */
static int parse_args(const char *s, char **argv, int max)
{
    int n = 0;
    while (*s && *s != ')' && n < max)
    {
        while (*s == ' ') s++;
        char buf[4096]; size_t len = 0;
        if (*s == '"')
        {
            for (s++; *s && *s != '"' && len < sizeof buf - 1; s++) { if (*s == '^' && s[1]) s++; buf[len++] = *s; }
            if (*s == '"') s++;
        }
        else while (*s && *s != ',' && *s != ')' && len < sizeof buf - 1) buf[len++] = *s++;
        while (len && buf[len - 1] == ' ') len--;
        argv[n++] = dup_n(buf, len);
        while (*s == ' ') s++;
        if (*s == ',') s++;
    }
    return n;
}
static void free_args(char **argv, int n) { for (int i = 0; i < n; i++) free(argv[i]); }

static int in_cluster(const table_t *t, int r, const char *cluster)
{
    return !cluster || !*cluster || col_index(t, "CLUSTER") < 0 || !strcasecmp(cell(t, r, "CLUSTER"), cluster);
}
static int matches(const table_t *t, int r, const char *filter)
{
    while (filter && *filter)
    {
        while (*filter == ' ') filter++;
        const char *eq = strchr(filter, '=');
        if (!eq) break;
        char *name = dup_n(filter, (size_t)(eq - filter)), *value[1];
        const char *end = eq + 1;
        if (*end == '"') { end = strchr(end + 1, '"'); end = end ? end + 1 : eq + strlen(eq); }
        else end += strcspn(end, " ");
        char *v = dup_n(eq + 1, (size_t)(end - eq - 1));
        parse_args(v, value, 1);
        int c = col_index(t, name), ok = c >= 0 && !strcasecmp(t->cells[r * t->ncols + c], value[0]);
        free(name); free(v); free(value[0]);
        if (!ok) return 0;
        filter = end;
    }
    return 1;
}

/* Calls found for each occurrence of schedule item r that overlaps [from, to). */
typedef struct { table_t *out; const table_t *items; int item, inherited, count; long long start, end; } occ_ctx;
static void occurrences(const table_t *t, int r, long long from, long long to, void (*found)(occ_ctx *, long long, long long), occ_ctx *ctx)
{
    static const long long unit[] = { 0, 1, 60, 3600, 86400 };
    long long start = num(t, r, "START"), dur = num(t, r, "END") - start, until = num(t, r, "RECUNTIL");
    long long interval = num(t, r, "INTERVAL") > 0 ? num(t, r, "INTERVAL") : 1, maxrec = num(t, r, "MAXREC");
    int freq = (int)num(t, r, "FREQ"), mask = (int)num(t, r, "WEEKDAYMASK");
    long long startDay = start / TICKS / 86400, firstDay = (num(t, r, "WEEKDAY") + 7) % 7;
    long long weekStart = startDay - ((startDay + 1 - firstDay) % 7 + 7) % 7; /* 1601-01-01 was a Monday */
    long long n = 0;
    for (long long k = 0; k < 10000000; k++)
    {
        long long s = start;
        if (freq >= 1 && freq <= 4) s = start + k * interval * unit[freq] * TICKS;
        else if (freq == 5)
        {
            long long day = startDay + k;
            s = start + k * 86400 * TICKS;
            if (((day - weekStart) / 7) % interval || !(mask & (1 << ((day + 1) % 7)))) continue;
        }
        else if (k > 0) break;
        if (s >= to || (maxrec > 0 && ++n > maxrec) || (k > 0 && until != -1 && until != 0 && s > until)) break;
        if (s + dur > from) found(ctx, s, s + dur);
    }
}
static void config_found(occ_ctx *ctx, long long s, long long e)
{
    static const char *cols[] = { "id", "equipment", "state", "start", "occurrencestart", "end", "occurrenceend", "desc", "freq", "interval", "weekday", "weekdaymask", "maxrec", "recUntil", "dayord", "day", "month", "specialinc", "groupids" };
    char *v[19], os[32], oe[32];
    if (ctx->count++) return;
    snprintf(os, sizeof os, "%lld", s); snprintf(oe, sizeof oe, "%lld", e);
    for (int c = 0; c < 19; c++) v[c] = c == 4 ? os : c == 6 ? oe : (char *)cell(ctx->items, ctx->item, cols[c]);
    add_row(ctx->out, v, 19);
}
static void runtime_found(occ_ctx *ctx, long long s, long long e)
{
    char ss[32], es[32], *v[6] = { (char *)cell(ctx->items, ctx->item, "EQUIPMENT"), (char *)cell(ctx->items, ctx->item, "STATE"), ss, es, ctx->inherited ? "1" : "0", (char *)cell(ctx->items, ctx->item, "DESC") };
    snprintf(ss, sizeof ss, "%lld", s); snprintf(es, sizeof es, "%lld", e);
    add_row(ctx->out, v, 6);
}
static int by_start(const void *a, const void *b)
{
    long long x = atoll(((char *const *)a)[2]), y = atoll(((char *const *)b)[2]);
    return (x > y) - (x < y);
}
static void query_schedules(runtime_t *rt, char **args, int argc, const char *filter, const char *cluster, table_t *out)
{
    table_t *items = get_table(rt, "SCHEDULE");
    int runtime = argc == 5 && !strcasecmp(args[1], "Runtime");
    if (!items || (argc != 4 && !runtime)) return;
    long long from = atoll(args[runtime ? 3 : 2]), to = from + atoll(args[runtime ? 4 : 3]) * TICKS;
    set_columns(out, runtime ? "EQUIPMENT\tSTATE\tSTART\tEND\tINHERITED\tDESC" : "id\tequipment\tstate\tstart\toccurrencestart\tend\toccurrenceend\tdesc\tfreq\tinterval\tweekday\tweekdaymask\tmaxrec\trecUntil\tdayord\tday\tmonth\tspecialinc\tgroupids");
    for (int r = 0; r < items->nrows; r++)
    {
        if (!in_cluster(items, r, cluster)) continue;
        occ_ctx ctx = { out, items, r, 0, 0, 0, 0 };
        if (runtime)
        {
            const char *equip = cell(items, r, "EQUIPMENT");
            size_t len = strlen(equip);
            ctx.inherited = strcasecmp(equip, args[2]) != 0;
            if (ctx.inherited && (strncasecmp(equip, args[2], len) || args[2][len] != '.')) continue;
            occurrences(items, r, from, to, runtime_found, &ctx);
        }
        else if (matches(items, r, filter)) occurrences(items, r, from, to, config_found, &ctx);
    }
    if (runtime) qsort(out->cells, (size_t)out->nrows, sizeof(char *) * 6, by_start);
}

void *ctOpen(const char *computer, const char *user, const char *password, unsigned mode)
{
    const char *path = getenv("CTAPI_RUNTIME");
    runtime_t *rt = calloc(1, sizeof *rt);
    (void)computer; (void)password; (void)mode;
    pthread_mutex_lock(&lock);
    int ok = path && load(rt, path);
    pthread_mutex_unlock(&lock);
    if (!ok) { free(rt); errno = ERROR_CONNECTION_REFUSED; return NULL; }
    snprintf(rt->user, sizeof rt->user, "%s", user ? user : "");
    return rt;
}

void *ctFindFirstEx(void *h, const char *tableName, const char *filter, const char *cluster, int *objHandle, unsigned flags)
{
    runtime_t *rt = h;
    int slot = -1, err = CT_ERROR(CT_ERROR_NO_RECORDS_OR_TABLES);
    (void)flags;
    if (!rt) { errno = ERROR_INVALID_HANDLE; return NULL; }
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_FINDS && slot < 0; i++) if (!finds[i].used) slot = i;
    if (slot >= 0)
    {
        find_t *f = &finds[slot];
        table_t *t;
        memset(f, 0, sizeof *f);
        if (tableName[0] == '"')
        {
            char *args[MAX_ARGS];
            int argc = parse_args(tableName, args, MAX_ARGS);
            if (argc > 0 && !strcasecmp(args[0], "SCHEDULE")) query_schedules(rt, args, argc, filter, cluster, &f->result);
            free_args(args, argc);
        }
        else if ((t = get_table(rt, tableName)))
        {
            for (int c = 0; c < t->ncols; c++) f->result.cols[c] = strdup(t->cols[c]);
            f->result.ncols = t->ncols;
            for (int r = 0; r < t->nrows; r++)
                if (in_cluster(t, r, cluster) && matches(t, r, filter)) add_row(&f->result, t->cells + r * t->ncols, t->ncols);
        }
        if (f->result.nrows > 0) { f->used = 1; *objHandle = slot + 1; err = 0; }
        else free_table(&f->result);
    }
    pthread_mutex_unlock(&lock);
    if (err) { errno = err; return NULL; }
    return &finds[slot];
}

int ctFindNext(void *hFind, int *objHandle)
{
    find_t *f = hFind;
    if (!f || !f->used) { errno = ERROR_INVALID_HANDLE; return 0; }
    if (f->row + 1 >= f->result.nrows) { errno = CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND); return 0; }
    f->row++;
    *objHandle = (int)(f - finds) + 1;
    return 1;
}

int ctGetProperty(int objHandle, const char *name, char *buffer, int length, unsigned *resultLength, unsigned type)
{
    find_t *f = objHandle > 0 && objHandle <= MAX_FINDS ? &finds[objHandle - 1] : NULL;
    int c = f && f->used ? col_index(&f->result, name) : -2;
    (void)type;
    if (c < 0) { errno = c == -2 ? ERROR_INVALID_HANDLE : ERROR_INVALID_PARAMETER; return 0; }
    snprintf(buffer, (size_t)length, "%s", f->result.cells[f->row * f->result.ncols + c]);
    if (resultLength) *resultLength = (unsigned)strlen(buffer);
    return 1;
}

int ctFindClose(void *hFind)
{
    find_t *f = hFind;
    if (!f || !f->used) { errno = ERROR_INVALID_HANDLE; return 0; }
    pthread_mutex_lock(&lock);
    free_table(&f->result);
    f->used = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

static int equip_row(runtime_t *rt, const char *name, const char *cluster)
{
    table_t *t = get_table(rt, "EQUIP");
    for (int r = 0; t && r < t->nrows; r++) if (!strcasecmp(cell(t, r, "NAME"), name) && in_cluster(t, r, cluster)) return r;
    return -1;
}
static int state_allowed(runtime_t *rt, const char *equip, const char *state)
{
    table_t *t = get_table(rt, "EQUIPSTATE");
    int any = 0;
    for (int r = 0; t && r < t->nrows; r++)
        if (!strcasecmp(cell(t, r, "EQUIPMENT"), equip)) { any = 1; if (!strcasecmp(cell(t, r, "NAME"), state)) return 1; }
    return !any;
}
static int schedule_row(runtime_t *rt, const char *cluster, const char *id)
{
    table_t *t = get_table(rt, "SCHEDULE");
    for (int r = 0; t && r < t->nrows; r++) if (num(t, r, "ID") == atoll(id) && in_cluster(t, r, cluster)) return r;
    return -1;
}

/* Runs one Cicode call; returns 0 and the result text, or an error code. */
static int cicode(runtime_t *rt, const char *name, char **a, int argc, char *out, size_t size)
{
    table_t *equip = get_table(rt, "EQUIP"), *sched = get_table(rt, "SCHEDULE");
    int r;
    if (!strcasecmp(name, "UserInfo") && argc == 1)
    {
        if (atoi(a[0]) != 1) return ERROR_INVALID_PARAMETER;
        snprintf(out, size, "%s", rt->user);
    }
    else if ((!strcasecmp(name, "EquipGetProperty") || !strcasecmp(name, "EquipSetProperty")) && argc == 4)
    {
        if ((r = equip_row(rt, a[0], a[3])) < 0) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
        if (col_index(equip, a[1]) < 0) return ERROR_INVALID_PARAMETER;
        if (!strcasecmp(name, "EquipGetProperty")) { snprintf(out, size, "%s", cell(equip, r, a[1])); return 0; }
        if (!strcasecmp(a[1], "State") && !state_allowed(rt, a[0], a[2])) return ERROR_INVALID_PARAMETER;
        set_cell(equip, r, a[1], a[2]);
        save(rt);
        snprintf(out, size, "0");
    }
    else if ((!strcasecmp(name, "ScheduleItemAdd") || !strcasecmp(name, "ScheduleItemModify")) && argc == 6)
    {
        int add = !strcasecmp(name, "ScheduleItemAdd");
        if (atoll(a[4]) <= atoll(a[3])) return ERROR_INVALID_PARAMETER;
        if (add)
        {
            char id[32], *v[18] = { id, a[1], a[2], a[3], a[4], a[5], "0", "1", "0", "0", "-1", "-1", "-1", "-1", "-1", "0", "", a[0] };
            long long max = 0;
            if (equip_row(rt, a[1], a[0]) < 0) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
            if (!sched) { if (rt->ntables == MAX_TABLES) return ERROR_INVALID_PARAMETER; sched = new_table(rt, "SCHEDULE", SCHEDULE_COLS); }
            for (r = 0; r < sched->nrows; r++) if (num(sched, r, "ID") > max) max = num(sched, r, "ID");
            snprintf(id, sizeof id, "%lld", max + 1);
            add_row(sched, v, 18);
            snprintf(out, size, "%s", id);
        }
        else
        {
            if ((r = schedule_row(rt, a[0], a[1])) < 0) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
            set_cell(sched, r, "STATE", a[2]); set_cell(sched, r, "START", a[3]); set_cell(sched, r, "END", a[4]); set_cell(sched, r, "DESC", a[5]);
            snprintf(out, size, "0");
        }
    }
    else if (!strcasecmp(name, "ScheduleItemSetRepeat") && argc == 13)
    {
        static const char *cols[] = { "FREQ", "INTERVAL", "WEEKDAY", "WEEKDAYMASK", "MAXREC", "RECUNTIL", "DAYORD", "DAY", "MONTH", "SPECIALINC", "GROUPIDS" };
        if ((r = schedule_row(rt, a[0], a[1])) < 0) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
        for (int c = 0; c < 11; c++) set_cell(sched, r, cols[c], a[c + 2]);
        snprintf(out, size, "0");
    }
    else if (!strcasecmp(name, "ScheduleItemDelete") && argc == 2)
    {
        if ((r = schedule_row(rt, a[0], a[1])) < 0) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
        delete_row(sched, r);
        snprintf(out, size, "0");
    }
    else if (!strcasecmp(name, "ServerGetProperty") && argc == 4)
    {
        if (strcasecmp(a[3], "Report")) return CT_ERROR(CT_ERROR_OBJECT_NOT_FOUND);
        if (!strcasecmp(a[1], "RDBMemTime")) snprintf(out, size, "%lld", rt->rdbMemTime);
        else if (!strcasecmp(a[1], "SchedulingDiskTime")) snprintf(out, size, "%lld", rt->schedDiskTime);
        else return ERROR_INVALID_PARAMETER;
        return 0;
    }
    else return ERROR_INVALID_FUNCTION;
    if (!strncasecmp(name, "Schedule", 8)) { save(rt); rt->schedDiskTime = now_filetime(); }
    return 0;
}

int ctCicode(void *h, const char *cmd, unsigned hWin, unsigned mode, char *result, unsigned length, void *overlapped)
{
    runtime_t *rt = h;
    const char *open = strchr(cmd, '(');
    char *args[MAX_ARGS], *name = dup_n(cmd, open ? (size_t)(open - cmd) : strlen(cmd)), out[4096] = "";
    int argc = open ? parse_args(open + 1, args, MAX_ARGS) : 0, err;
    (void)hWin; (void)mode; (void)overlapped;
    if (!rt) err = ERROR_INVALID_HANDLE;
    else
    {
        pthread_mutex_lock(&lock);
        err = cicode(rt, name, args, argc, out, sizeof out);
        pthread_mutex_unlock(&lock);
    }
    free_args(args, argc); free(name);
    if (err) { errno = err; return 0; }
    if (result && length) snprintf(result, length, "%s", out);
    return 1;
}
