/* Stand-in for kernel32's LoadLibrary, which KT20's constructor calls through DllImport("kernel32"):
   it opens the named library with dlopen and returns its handle, or NULL. */
#include <dlfcn.h>

void *LoadLibrary(const char *lpFileName)
{
    return dlopen(lpFileName, RTLD_NOW);
}
