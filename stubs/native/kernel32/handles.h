/* Stand-in for kernel32.dll (Windows API) on Mono: the handle table shared by the functions here.
   Handles are small numbers, as Windows handles are, so callers that keep them in 32 bits work. */
#ifndef K32_HANDLES_H
#define K32_HANDLES_H
#include <stdint.h>

typedef void (*k32_close_fn)(void *object);

/* Returns the new handle, or 0 when the table is full. */
intptr_t k32_handle_add(void *object, k32_close_fn close, int type);
/* Returns the object of a live handle of the given type, else NULL. */
void *k32_handle_get(intptr_t handle, int type);

#define K32_TYPE_IOCP 1
#endif
