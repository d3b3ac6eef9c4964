/*
 * Stand-in for the named file-mapping calls of Windows kernel32.dll that the Runtime Manager (part 047)
 * uses to read the global objects its runtime processes publish ("Torleren.Process.<process id>", the
 * project signature). Built as libkernel32FileMapping.so; the program's .config maps its "kernel32"
 * imports here. A named object is the POSIX shared memory object of the same name (/dev/shm/<name>),
 * so a runtime process publishes one by writing that file; the text ends at its first zero byte.
 */
#include <fcntl.h>
#include <stdint.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define FILE_MAP_READ 2
#define VIEWS 64

static struct { void *address; size_t length; } views[VIEWS];

unsigned int OpenFileMapping(int access, int inherit, const char *name)
{
    char path[256] = "/";
    int i, fd;
    (void)inherit;
    if (name == NULL || (access & FILE_MAP_READ) == 0) return 0;
    for (i = 0; name[i] != 0 && i < 254; ++i) path[i + 1] = name[i] == '/' || name[i] == '\\' ? '_' : name[i];
    path[i + 1] = 0;
    fd = shm_open(path, O_RDONLY, 0);
    return fd < 0 ? 0 : (unsigned int)fd;
}

/* Maps the whole object (size 0) or its first size bytes, with a zero byte after the text. */
void *MapViewOfFile(unsigned int handle, int access, unsigned int offsetHigh, unsigned int offsetLow, unsigned int size)
{
    struct stat status;
    size_t length;
    void *address;
    int i;
    (void)access;
    if (fstat((int)handle, &status) != 0) return NULL;
    length = size != 0 ? size : (size_t)status.st_size;
    address = mmap(NULL, length + 1, PROT_READ | PROT_WRITE, MAP_PRIVATE, (int)handle, ((off_t)offsetHigh << 32) | offsetLow);
    if (address == MAP_FAILED) return NULL;
    ((char *)address)[length < (size_t)status.st_size ? length : (size_t)status.st_size] = 0;
    for (i = 0; i < VIEWS && views[i].address != NULL; ++i) ;
    if (i < VIEWS) { views[i].address = address; views[i].length = length + 1; }
    return address;
}

int UnmapViewOfFile(void *address)
{
    int i;
    for (i = 0; i < VIEWS; ++i)
        if (views[i].address == address && address != NULL)
        {
            munmap(address, views[i].length);
            views[i].address = NULL;
            return 1;
        }
    return 0;
}

int CloseHandle(unsigned int handle) { return close((int)handle) == 0; }
