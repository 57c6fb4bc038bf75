/* Stand-in for Windows' kernel32.dll, for running under Mono on Linux: the calls this program makes,
   on top of dlopen. Built as an ELF file named kernel32.dll beside LocalService.exe; the program's
   config maps kernel32.dll to it outside Windows. */
#include <dlfcn.h>
#include <stddef.h>

void *LoadLibraryA(const char *fileName)
{
    char path[4096];
    size_t i;
    for (i = 0; fileName[i] != '\0' && i < sizeof path - 1; i++)
        path[i] = fileName[i] == '\\' ? '/' : fileName[i];
    path[i] = '\0';
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *LoadLibrary(const char *fileName)
{
    return LoadLibraryA(fileName);
}

/* As on Windows, no module means no export: dlsym would search the whole process instead. */
void *GetProcAddress(void *module, const char *procName)
{
    return module == NULL ? NULL : dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

/* Linux has no working set to trim; the call succeeds as it would on Windows. */
int SetProcessWorkingSetSize(void *process, int minSize, int maxSize)
{
    return 1;
}
