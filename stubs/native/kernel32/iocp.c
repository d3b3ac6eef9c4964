/* Stand-in for kernel32.dll (Windows API) on Mono: I/O completion ports used as a queue of
   completion packets (CreateIoCompletionPort with no file, PostQueuedCompletionStatus,
   GetQueuedCompletionStatus). Packets are handed out first in, first out; a waiting thread
   blocks until a packet arrives or its timeout ends. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>
#include "handles.h"

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define WAIT_TIMEOUT 258
#define INFINITE 0xFFFFFFFFu

typedef struct packet {
    uint32_t bytes;
    uintptr_t key;
    void *overlapped;
    struct packet *next;
} packet;

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t arrived;
    packet *head, *tail;
} port;

static void port_close(void *object)
{
    port *p = object;
    while (p->head) {
        packet *next = p->head->next;
        free(p->head);
        p->head = next;
    }
    pthread_cond_destroy(&p->arrived);
    pthread_mutex_destroy(&p->lock);
    free(p);
}

intptr_t CreateIoCompletionPort(intptr_t fileHandle, intptr_t existingPort, uintptr_t key, uint32_t concurrency)
{
    (void)key; (void)concurrency;
    if (fileHandle != INVALID_HANDLE_VALUE || existingPort != 0) {
        /* Only a new port without a file is supported. */
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    port *p = calloc(1, sizeof(port));
    if (p == NULL) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return 0;
    }
    pthread_mutex_init(&p->lock, NULL);
    pthread_cond_init(&p->arrived, NULL);
    intptr_t handle = k32_handle_add(p, port_close, K32_TYPE_IOCP);
    if (handle == 0) {
        port_close(p);
        errno = ERROR_NOT_ENOUGH_MEMORY;
    }
    return handle;
}

int PostQueuedCompletionStatus(intptr_t handle, uint32_t bytes, uintptr_t key, void *overlapped)
{
    port *p = k32_handle_get(handle, K32_TYPE_IOCP);
    packet *k = p ? malloc(sizeof(packet)) : NULL;
    if (k == NULL) {
        errno = p ? ERROR_NOT_ENOUGH_MEMORY : ERROR_INVALID_HANDLE;
        return 0;
    }
    k->bytes = bytes;
    k->key = key;
    k->overlapped = overlapped;
    k->next = NULL;
    pthread_mutex_lock(&p->lock);
    if (p->tail) p->tail->next = k; else p->head = k;
    p->tail = k;
    pthread_cond_signal(&p->arrived);
    pthread_mutex_unlock(&p->lock);
    return 1;
}

int GetQueuedCompletionStatus(intptr_t handle, uint32_t *bytes, uintptr_t *key, void **overlapped, uint32_t milliseconds)
{
    port *p = k32_handle_get(handle, K32_TYPE_IOCP);
    if (p == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&p->lock);
    while (p->head == NULL) {
        if (milliseconds == INFINITE)
            pthread_cond_wait(&p->arrived, &p->lock);
        else if (pthread_cond_timedwait(&p->arrived, &p->lock, &deadline) == ETIMEDOUT && p->head == NULL) {
            pthread_mutex_unlock(&p->lock);
            *overlapped = NULL;
            errno = WAIT_TIMEOUT;
            return 0;
        }
    }
    packet *k = p->head;
    p->head = k->next;
    if (p->head == NULL) p->tail = NULL;
    pthread_mutex_unlock(&p->lock);
    *bytes = k->bytes;
    *key = k->key;
    *overlapped = k->overlapped;
    free(k);
    return 1;
}
