/*
 * Stand-in for an IO device of the native IO server (a program of its own, not in this tree),
 * built as libIODevice.so. Part 026 (Torleren.PelnoVik.DSServers) calls a device through its
 * IIODevice block (the entry points' addresses, then its tags); the layouts below are those that
 * 026 declares in NativeTypes.cs. The device holds each tag's value as text:
 *  - Read answers at once through the callback's OnReadCompleted and gives back Pending.
 *  - Write stores the value and gives Success.
 *  - Subscribe hands the tag's value to the tag's callback at once and again at every change;
 *    Unsubscribe stops that.
 * The IO server, whose part the tests play, makes the device and its tags (IODeviceCreate,
 * IODeviceAddTag) and reads or changes a value in the field (IODeviceGetValue, IODeviceSetValue).
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MAX_TAGS 64
#define MAX_SUBSCRIPTIONS 256
#define VALUE_SIZE 255

enum { ASYNCH_SUCCESS, ASYNCH_ERROR, ASYNCH_PENDING };

typedef struct
{
    const char *name;
    int dataType;
    int format;
    double rawZero, rawFull, engZero, engFull;
    unsigned char isAlarmed, isTrended, hasEventData;
} ITagDefinition;

typedef struct
{
    long long operationHandle;
    int status;
    unsigned short torlerenError;
    unsigned int driverError;
    long long timestamp;
    char value[VALUE_SIZE];
} ValueArgs;

typedef struct Callback { long long owner; void (*onValue)(struct Callback *, ValueArgs *); } Callback;

typedef struct IIODevice
{
    int (*Read)(struct IIODevice *, ITagDefinition *, long long, Callback *);
    int (*Write)(struct IIODevice *, ITagDefinition *, const char *, unsigned short *, unsigned int *);
    void (*Subscribe)(struct IIODevice *, ITagDefinition *, long long, unsigned int, Callback *);
    void (*Unsubscribe)(struct IIODevice *, long long);
    int backgroundPolled;
    int tagCount;
    ITagDefinition **tags;
} IIODevice;

typedef struct { int used; long long handle; ITagDefinition *tag; Callback *callback; } Subscription;

typedef struct
{
    IIODevice device;
    ITagDefinition *tags[MAX_TAGS];
    char values[MAX_TAGS][VALUE_SIZE];
    Subscription subscriptions[MAX_SUBSCRIPTIONS];
    pthread_mutex_t lock;
} Device;

static long long FileTimeNow(void)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    return ((long long)now.tv_sec + 11644473600LL) * 10000000LL + now.tv_nsec / 100;
}

static int IndexOf(Device *d, ITagDefinition *tag)
{
    for (int i = 0; i < d->device.tagCount; i++)
        if (d->tags[i] == tag)
            return i;
    return -1;
}

static void Args(Device *d, int index, long long handle, ValueArgs *args)
{
    memset(args, 0, sizeof *args);
    args->operationHandle = handle;
    args->status = ASYNCH_SUCCESS;
    args->timestamp = FileTimeNow();
    strncpy(args->value, d->values[index], VALUE_SIZE - 1);
}

/* Hands the tag's value to each subscription of it; the caller holds the lock. */
static void Publish(Device *d, int index)
{
    ValueArgs args;
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
        if (d->subscriptions[i].used && d->subscriptions[i].tag == d->tags[index])
        {
            Args(d, index, d->subscriptions[i].handle, &args);
            d->subscriptions[i].callback->onValue(d->subscriptions[i].callback, &args);
        }
}

static int DeviceRead(IIODevice *device, ITagDefinition *tag, long long operationHandle, Callback *callback)
{
    Device *d = (Device *)device;
    ValueArgs args;
    pthread_mutex_lock(&d->lock);
    int index = IndexOf(d, tag);
    if (index >= 0)
        Args(d, index, operationHandle, &args);
    pthread_mutex_unlock(&d->lock);
    if (index < 0)
        return ASYNCH_ERROR;
    callback->onValue(callback, &args);
    return ASYNCH_PENDING;
}

static int DeviceWrite(IIODevice *device, ITagDefinition *tag, const char *value, unsigned short *torlerenError, unsigned int *driverError)
{
    Device *d = (Device *)device;
    pthread_mutex_lock(&d->lock);
    int index = IndexOf(d, tag);
    if (index >= 0)
    {
        strncpy(d->values[index], value, VALUE_SIZE - 1);
        Publish(d, index);
    }
    pthread_mutex_unlock(&d->lock);
    *torlerenError = 0;
    *driverError = index < 0 ? 1 : 0;
    return index < 0 ? ASYNCH_ERROR : ASYNCH_SUCCESS;
}

static void DeviceSubscribe(IIODevice *device, ITagDefinition *tag, long long handle, unsigned int pollRate, Callback *callback)
{
    Device *d = (Device *)device;
    ValueArgs args;
    (void)pollRate;
    pthread_mutex_lock(&d->lock);
    int index = IndexOf(d, tag);
    for (int i = 0; i < MAX_SUBSCRIPTIONS && index >= 0; i++)
        if (!d->subscriptions[i].used)
        {
            d->subscriptions[i] = (Subscription){ 1, handle, tag, callback };
            Args(d, index, handle, &args);
            callback->onValue(callback, &args);
            break;
        }
    pthread_mutex_unlock(&d->lock);
}

static void DeviceUnsubscribe(IIODevice *device, long long handle)
{
    Device *d = (Device *)device;
    pthread_mutex_lock(&d->lock);
    for (int i = 0; i < MAX_SUBSCRIPTIONS; i++)
        if (d->subscriptions[i].used && d->subscriptions[i].handle == handle)
            d->subscriptions[i].used = 0;
    pthread_mutex_unlock(&d->lock);
}

IIODevice *IODeviceCreate(int backgroundPolled)
{
    Device *d = calloc(1, sizeof(Device));
    pthread_mutexattr_t recursive;
    pthread_mutexattr_init(&recursive);
    pthread_mutexattr_settype(&recursive, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&d->lock, &recursive);
    d->device.Read = DeviceRead;
    d->device.Write = DeviceWrite;
    d->device.Subscribe = DeviceSubscribe;
    d->device.Unsubscribe = DeviceUnsubscribe;
    d->device.backgroundPolled = backgroundPolled;
    d->device.tags = d->tags;
    return &d->device;
}

/* A copy of the definition becomes a tag of the device, holding the value. */
ITagDefinition *IODeviceAddTag(IIODevice *device, const ITagDefinition *definition, const char *value)
{
    Device *d = (Device *)device;
    ITagDefinition *tag = NULL;
    pthread_mutex_lock(&d->lock);
    if (d->device.tagCount < MAX_TAGS)
    {
        tag = malloc(sizeof *tag);
        *tag = *definition;
        tag->name = strdup(definition->name);
        strncpy(d->values[d->device.tagCount], value, VALUE_SIZE - 1);
        d->tags[d->device.tagCount++] = tag;
    }
    pthread_mutex_unlock(&d->lock);
    return tag;
}

static int IndexOfName(Device *d, const char *name)
{
    for (int i = 0; i < d->device.tagCount; i++)
        if (strcasecmp(d->tags[i]->name, name) == 0)
            return i;
    return -1;
}

/* The value changes in the field: the device's subscribers get it. */
int IODeviceSetValue(IIODevice *device, const char *name, const char *value)
{
    Device *d = (Device *)device;
    pthread_mutex_lock(&d->lock);
    int index = IndexOfName(d, name);
    if (index >= 0)
    {
        strncpy(d->values[index], value, VALUE_SIZE - 1);
        Publish(d, index);
    }
    pthread_mutex_unlock(&d->lock);
    return index >= 0;
}

int IODeviceGetValue(IIODevice *device, const char *name, char *buffer, int size)
{
    Device *d = (Device *)device;
    pthread_mutex_lock(&d->lock);
    int index = IndexOfName(d, name);
    if (index >= 0 && size > 0)
    {
        strncpy(buffer, d->values[index], size - 1);
        buffer[size - 1] = 0;
    }
    pthread_mutex_unlock(&d->lock);
    return index >= 0;
}
