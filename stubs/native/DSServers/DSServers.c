/*
 * Stand-in for the native half of the mixed-mode DSServers module and for the native IO server's
 * services it calls (neither is in this tree), built as libDSServers.so, which Mono loads for
 * DllImport("DSServers.dll"). Written from its caller, part 026 (Torleren.PelnoVik.DSServers);
 * only what it calls (malloc and free come from the C library):
 *  - AllocateMemory/delete and AllocateAlignedBlock/DeallocateRaw: the module's allocators.
 *  - TranOpen/TranSend/TranClose: the kernel's trans, here a plain link inside the process: a
 *    tran opened to a server reaches the function that TranListen registered under the server's
 *    cluster and name. Both ends are told 0x13 once the link stands; TranSend hands the message to
 *    the other end's function; TranClose tells the other end 0x14 and ends the link.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_TRANS 256
#define MAX_LISTENERS 16
#define TRAN_CONNECTED 0x13
#define TRAN_DISCONNECTED 0x14

typedef void (*TRAN_CALLBACK)(short hTran, short type, void *pData, int length, void *pInst);

typedef struct { int used; short peer; TRAN_CALLBACK callback; void *inst; } Tran;
typedef struct { int used; char cluster[64]; char server[64]; TRAN_CALLBACK callback; void *inst; } Listener;

static Tran trans[MAX_TRANS];
static Listener listeners[MAX_LISTENERS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void *AllocateMemory(unsigned long long size) { return malloc(size); }
void delete(void *block, unsigned long long size) { (void)size; free(block); }

void *AllocateAlignedBlock(unsigned long long size)
{
    void *block = NULL;
    return posix_memalign(&block, 32, size) == 0 ? block : NULL;
}

void DeallocateRaw(void *block) { free(block); }

/* The server's end: trans opened to cluster and server reach callback with inst. */
int TranListen(const char *cluster, const char *server, TRAN_CALLBACK callback, void *inst)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_LISTENERS && result < 0; i++)
        if (!listeners[i].used || (strcasecmp(listeners[i].cluster, cluster) == 0 && strcasecmp(listeners[i].server, server) == 0))
        {
            listeners[i].used = 1;
            strncpy(listeners[i].cluster, cluster, sizeof listeners[i].cluster - 1);
            strncpy(listeners[i].server, server, sizeof listeners[i].server - 1);
            listeners[i].callback = callback;
            listeners[i].inst = inst;
            result = 0;
        }
    pthread_mutex_unlock(&lock);
    return result;
}

static short NewTran(TRAN_CALLBACK callback, void *inst)
{
    for (short h = 0; h < MAX_TRANS; h++)
        if (!trans[h].used)
        {
            trans[h].used = 1;
            trans[h].callback = callback;
            trans[h].inst = inst;
            return h;
        }
    return -1;
}

short TranOpen(const char *cluster, const char *server, TRAN_CALLBACK callback, void *inst)
{
    short client = -1, end = -1;
    Listener listener = { 0 };
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_LISTENERS && end < 0; i++)
        if (listeners[i].used && strcasecmp(listeners[i].cluster, cluster) == 0 && strcasecmp(listeners[i].server, server) == 0)
        {
            listener = listeners[i];
            client = NewTran(callback, inst);
            end = client < 0 ? -1 : NewTran(listener.callback, listener.inst);
            if (client >= 0 && end < 0)
                trans[client].used = 0;
        }
    if (end >= 0)
    {
        trans[client].peer = end;
        trans[end].peer = client;
    }
    pthread_mutex_unlock(&lock);
    if (end < 0)
        return -1;
    listener.callback(end, TRAN_CONNECTED, NULL, 0, listener.inst);
    callback(client, TRAN_CONNECTED, NULL, 0, inst);
    return client;
}

int TranSend(short hTran, short type, void *data, int length)
{
    Tran peer = { 0 };
    short hPeer = -1;
    pthread_mutex_lock(&lock);
    if (hTran >= 0 && hTran < MAX_TRANS && trans[hTran].used)
    {
        hPeer = trans[hTran].peer;
        peer = trans[hPeer];
    }
    pthread_mutex_unlock(&lock);
    if (!peer.used)
        return 0;
    peer.callback(hPeer, type, data, length, peer.inst);
    return 1;
}

void TranClose(short hTran)
{
    Tran peer = { 0 };
    short hPeer = -1;
    pthread_mutex_lock(&lock);
    if (hTran >= 0 && hTran < MAX_TRANS && trans[hTran].used)
    {
        hPeer = trans[hTran].peer;
        peer = trans[hPeer];
        trans[hTran].used = 0;
        trans[hPeer].used = 0;
    }
    pthread_mutex_unlock(&lock);
    if (peer.used)
        peer.callback(hPeer, TRAN_DISCONNECTED, NULL, 0, peer.inst);
}
