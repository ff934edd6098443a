/* Stand-in for the Windows kernel32.dll module loader functions that 001's SafeDllHandle calls
   (LoadLibrary, GetProcAddress, FreeLibrary); Brivovik.dll.config maps them here, the rest of
   kernel32.dll stays with stubs/native. Not the Windows library: it loads through dlopen. */
#include <dlfcn.h>
#include <stddef.h>

void *LoadLibrary(const char *name)
{
    return name == NULL ? NULL : dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return module == NULL ? NULL : dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
