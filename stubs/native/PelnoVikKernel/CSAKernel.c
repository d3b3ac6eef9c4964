/*
 * Stand-in for the services the native SCADA kernel (a program of its own, not in this tree) gives
 * the CSA module (part 022), built as libPelnoVikCSA.so, which Mono loads for
 * DllImport("PelnoVikCSA.dll"). Written from its callers in 022:
 *  - new/delete: the kernel's allocator for the blocks CSA hands back to it. The blocks are
 *    addressed as 32-bit values, as on the product's platform, so they come from one arena mapped
 *    below 2 GB; a freed block is reused by a later request that fits in it.
 *  - getTorlerenHandler/ctDestroyObject: the kernel's object handler and the release of a runtime
 *    object handle; the handles are counted so that a handle released twice is refused.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>

#define ARENA_SIZE (16u << 20)

typedef struct { unsigned int size; unsigned int used; } BlockHeader;

static unsigned char *arena;
static size_t arenaUsed;
static pthread_mutex_t arenaLock = PTHREAD_MUTEX_INITIALIZER;

static unsigned char *MapArena(void)
{
    for (uintptr_t hint = 0x10000000u; hint < 0x70000000u; hint += 0x10000000u)
    {
        void *p = mmap((void *)hint, ARENA_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == (void *)hint)
            return p;
        if (p != MAP_FAILED)
            munmap(p, ARENA_SIZE);
    }
    return NULL;
}

void *new(unsigned int size)
{
    unsigned int rounded = (size + 15u) & ~15u;
    BlockHeader *block = NULL;
    pthread_mutex_lock(&arenaLock);
    if (arena == NULL)
        arena = MapArena();
    for (size_t at = 0; arena != NULL && block == NULL && at < arenaUsed; at += sizeof(BlockHeader) + ((BlockHeader *)(arena + at))->size)
    {
        BlockHeader *candidate = (BlockHeader *)(arena + at);
        if (!candidate->used && candidate->size >= rounded)
            block = candidate;
    }
    if (arena != NULL && block == NULL && arenaUsed + sizeof(BlockHeader) + rounded <= ARENA_SIZE)
    {
        block = (BlockHeader *)(arena + arenaUsed);
        block->size = rounded;
        arenaUsed += sizeof(BlockHeader) + rounded;
    }
    if (block != NULL)
    {
        block->used = 1;
        memset(block + 1, 0, block->size);
    }
    pthread_mutex_unlock(&arenaLock);
    return block == NULL ? NULL : block + 1;
}

void delete(void *memory)
{
    if (memory != NULL)
    {
        pthread_mutex_lock(&arenaLock);
        ((BlockHeader *)memory - 1)->used = 0;
        pthread_mutex_unlock(&arenaLock);
    }
}

#define MAX_OBJECTS 4096
static unsigned char destroyed[MAX_OBJECTS];

int getTorlerenHandler(void)
{
    return 1;
}

/* 0 when the object is released, 274 (invalid argument) for an unknown handler or handle, or a
 * handle already released. */
int ctDestroyObject(int handler, int hObject)
{
    if (handler != 1 || hObject < 0 || hObject >= MAX_OBJECTS || destroyed[hObject])
        return 274;
    destroyed[hObject] = 1;
    return 0;
}
