/*
 * Stand-in for the task and semaphore-queue services of the native SCADA kernel (a program of its
 * own, not in this tree), built as libPelnoVikKernel.so, which Mono loads for
 * DllImport("PelnoVikKernel.dll"). Written from its caller, part 029 (Torleren.PelnoVik.Kernel
 * KernelTaskQueue); only what that queue uses:
 *  - KerTaskNew: a kernel task is a thread that runs its procedure with its own task handle.
 *  - KerTaskSelf: the handle of the kernel task whose thread calls it, -1 on any other thread.
 *  - KerTaskJoin: waits until the task's procedure has returned and frees the handle (from the
 *    task's own thread it only lets the thread go).
 *  - SemaphoreQueNew/Write/Read/Free: first-in first-out queues of entries (task control blocks)
 *    counted by a semaphore; Read waits up to the timeout in milliseconds (negative: for ever) and
 *    gives NULL when none came. The entries are the caller's; the kernel never looks inside them.
 */
#include <errno.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdlib.h>
#include <time.h>

#define MAX_HANDLES 256

typedef void (*KER_TASK_PROC)(short hTask);

typedef struct Entry { void *data; struct Entry *next; } Entry;
typedef struct { int used; sem_t count; pthread_mutex_t lock; Entry *head, *tail; } Queue;
typedef struct { int used; pthread_t thread; KER_TASK_PROC proc; short handle; } KerTask;

static Queue queues[MAX_HANDLES];
static KerTask tasks[MAX_HANDLES];
static pthread_mutex_t tableLock = PTHREAD_MUTEX_INITIALIZER;
static __thread short currentTask = -1;

short SemaphoreQueNew(const char *name)
{
    short h = -1;
    (void)name;
    pthread_mutex_lock(&tableLock);
    for (int i = 0; i < MAX_HANDLES && h < 0; i++)
        if (!queues[i].used)
        {
            h = (short)i;
            queues[i].used = 1;
            queues[i].head = queues[i].tail = NULL;
            sem_init(&queues[i].count, 0, 0);
            pthread_mutex_init(&queues[i].lock, NULL);
        }
    pthread_mutex_unlock(&tableLock);
    return h;
}

int SemaphoreQueWrite(short hQue, void *data)
{
    if (hQue < 0 || hQue >= MAX_HANDLES || !queues[hQue].used)
        return -1;
    Queue *q = &queues[hQue];
    Entry *e = malloc(sizeof(Entry));
    e->data = data;
    e->next = NULL;
    pthread_mutex_lock(&q->lock);
    if (q->tail) q->tail->next = e; else q->head = e;
    q->tail = e;
    pthread_mutex_unlock(&q->lock);
    sem_post(&q->count);
    return 0;
}

void *SemaphoreQueRead(short hQue, int timeoutMs)
{
    if (hQue < 0 || hQue >= MAX_HANDLES || !queues[hQue].used)
        return NULL;
    Queue *q = &queues[hQue];
    int rc;
    if (timeoutMs < 0)
    {
        while ((rc = sem_wait(&q->count)) != 0 && errno == EINTR) ;
    }
    else
    {
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += timeoutMs / 1000;
        until.tv_nsec += (long)(timeoutMs % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
        while ((rc = sem_timedwait(&q->count, &until)) != 0 && errno == EINTR) ;
    }
    if (rc != 0)
        return NULL;
    pthread_mutex_lock(&q->lock);
    Entry *e = q->head;
    q->head = e->next;
    if (!q->head) q->tail = NULL;
    pthread_mutex_unlock(&q->lock);
    void *data = e->data;
    free(e);
    return data;
}

void SemaphoreQueFree(short hQue)
{
    if (hQue < 0 || hQue >= MAX_HANDLES || !queues[hQue].used)
        return;
    Queue *q = &queues[hQue];
    while (q->head) { Entry *e = q->head; q->head = e->next; free(e); }
    sem_destroy(&q->count);
    pthread_mutex_destroy(&q->lock);
    pthread_mutex_lock(&tableLock);
    q->used = 0;
    pthread_mutex_unlock(&tableLock);
}

static void *TaskMain(void *arg)
{
    KerTask *t = arg;
    currentTask = t->handle;
    t->proc(t->handle);
    return NULL;
}

short KerTaskNew(const char *name, KER_TASK_PROC proc)
{
    short h = -1;
    (void)name;
    pthread_mutex_lock(&tableLock);
    for (int i = 0; i < MAX_HANDLES && h < 0; i++)
        if (!tasks[i].used)
        {
            tasks[i].used = 1;
            tasks[i].proc = proc;
            tasks[i].handle = (short)i;
            if (pthread_create(&tasks[i].thread, NULL, TaskMain, &tasks[i]) == 0)
                h = (short)i;
            else
                tasks[i].used = 0;
            break;
        }
    pthread_mutex_unlock(&tableLock);
    return h;
}

short KerTaskSelf(void)
{
    return currentTask;
}

void KerTaskJoin(short hTask)
{
    if (hTask < 0 || hTask >= MAX_HANDLES || !tasks[hTask].used)
        return;
    if (hTask == currentTask)
        pthread_detach(tasks[hTask].thread);
    else
        pthread_join(tasks[hTask].thread, NULL);
    pthread_mutex_lock(&tableLock);
    tasks[hTask].used = 0;
    pthread_mutex_unlock(&tableLock);
}
