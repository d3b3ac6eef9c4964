/* Stand-in for kernel32.dll (Windows API) on Mono: handle table and CloseHandle. */
#include <errno.h>
#include <pthread.h>
#include <stddef.h>
#include "handles.h"

#define K32_MAX_HANDLES 4096
#define ERROR_INVALID_HANDLE 6

static struct { void *object; k32_close_fn close; int type; } table[K32_MAX_HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

intptr_t k32_handle_add(void *object, k32_close_fn close, int type)
{
    intptr_t handle = 0;
    pthread_mutex_lock(&table_lock);
    for (int i = 1; i < K32_MAX_HANDLES; i++) {
        if (table[i].object == NULL) {
            table[i].object = object;
            table[i].close = close;
            table[i].type = type;
            handle = (intptr_t)i * 4;
            break;
        }
    }
    pthread_mutex_unlock(&table_lock);
    return handle;
}

void *k32_handle_get(intptr_t handle, int type)
{
    void *object = NULL;
    intptr_t i = handle / 4;
    pthread_mutex_lock(&table_lock);
    if (handle % 4 == 0 && i > 0 && i < K32_MAX_HANDLES && table[i].type == type)
        object = table[i].object;
    pthread_mutex_unlock(&table_lock);
    return object;
}

int CloseHandle(intptr_t handle)
{
    void *object = NULL;
    k32_close_fn close = NULL;
    intptr_t i = handle / 4;
    pthread_mutex_lock(&table_lock);
    if (handle % 4 == 0 && i > 0 && i < K32_MAX_HANDLES && table[i].object != NULL) {
        object = table[i].object;
        close = table[i].close;
        table[i].object = NULL;
        table[i].type = 0;
    }
    pthread_mutex_unlock(&table_lock);
    if (object == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    close(object);
    return 1;
}
