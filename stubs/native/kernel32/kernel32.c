/*
 * Stand-in for the Windows kernel32 calls that the Drarivan worker loader makes (NativeOS, WorkerImports)
 * and the Drivers make (GetModuleFileName, WritePrivateProfileString), each mapped onto what
 * Linux offers: LoadLibrary/GetProcAddress/FreeLibrary onto dlopen/dlsym/dlclose,
 * GetNativeSystemInfo onto uname/sysconf, GetSystemDirectory onto the system library folder,
 * GetModuleFileName onto dlinfo (a module is a dlopen handle, as LoadLibrary gives),
 * WritePrivateProfileString onto a rewrite of the INI file.
 * A library name "NAME.dll" is looked for as "libNAME.so" (Mono's own rule for DllImport names):
 * a bare name beside this stand-in, which is copied beside the assemblies, then in the system search;
 * a name with a folder in that folder. Strings are the UTF-8 Mono passes for ANSI/TStr parameters.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define PROCESSOR_ARCHITECTURE_INTEL 0
#define PROCESSOR_ARCHITECTURE_AMD64 9

typedef struct
{
    uint16_t processorArchitecture;
    uint16_t reserved;
    uint32_t pageSize;
    void *minimumApplicationAddress;
    void *maximumApplicationAddress;
    uintptr_t activeProcessorMask;
    uint32_t numberOfProcessors;
    uint32_t processorType;
    uint32_t allocationGranularity;
    uint16_t processorLevel;
    uint16_t processorRevision;
} SYSTEM_INFO;

/* The caller knows the Windows codes of the two worker builds, 32- and 64-bit. The worker
 * stand-in is built for this machine whatever its processor, so the machine is reported by its
 * word size as the one of the two that it runs. */
void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);

    memset(info, 0, sizeof(*info));
    info->processorArchitecture = sizeof(void *) == 8 ? PROCESSOR_ARCHITECTURE_AMD64 : PROCESSOR_ARCHITECTURE_INTEL;
    info->pageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->allocationGranularity = info->pageSize;
    info->numberOfProcessors = cpus > 0 ? (uint32_t)cpus : 1;
}

void *LoadLibrary(const char *name)
{
    char path[4096], base[1024];
    const char *file = strrchr(name, '/');
    size_t len;
    void *handle;

    file = file ? file + 1 : name;
    len = strlen(file);
    if (len > 4 && strcasecmp(file + len - 4, ".dll") == 0)
        len -= 4;
    snprintf(base, sizeof(base), "lib%.*s.so", (int)len, file);
    if (file != name)
    {
        snprintf(path, sizeof(path), "%.*s%s", (int)(file - name), name, base);
        return dlopen(path, RTLD_NOW);
    }

    Dl_info self;
    if (dladdr((void *)LoadLibrary, &self) && self.dli_fname && strrchr(self.dli_fname, '/'))
    {
        snprintf(path, sizeof(path), "%.*s/%s", (int)(strrchr(self.dli_fname, '/') - self.dli_fname), self.dli_fname, base);
        if ((handle = dlopen(path, RTLD_NOW)))
            return handle;
    }
    return dlopen(base, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

/* Returns the length copied, or the size needed with its terminating zero when the buffer is short. */
uint32_t GetSystemDirectory(char *buffer, uint32_t size)
{
    static const char dir[] = "/usr/lib";

    if (size < sizeof(dir))
        return sizeof(dir);
    memcpy(buffer, dir, sizeof(dir));
    return sizeof(dir) - 1;
}

/* The file of a module (a dlopen handle), or of the program for NULL; returns the length copied. */
uint32_t GetModuleFileName(void *module, char *buffer, uint32_t size)
{
    char exe[4096];
    struct link_map *map;
    const char *name = exe;
    ssize_t n;

    if (module)
    {
        if (dlinfo(module, RTLD_DI_LINKMAP, &map) != 0 || !map->l_name)
            return 0;
        name = map->l_name;
    }
    else if ((n = readlink("/proc/self/exe", exe, sizeof(exe) - 1)) < 0)
        return 0;
    else
        exe[n] = 0;
    if (size == 0)
        return 0;
    snprintf(buffer, size, "%s", name);
    return (uint32_t)strlen(buffer);
}

/* Sets key=value in [section] of an INI file, as Windows does: the file is made when it is missing
 * (its folder must exist), a missing section goes at the end, a missing key at the end of its
 * section; a NULL key removes the section, a NULL value the key. Names match without case. */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    FILE *f;
    char *text = NULL, *out, *line, *next;
    size_t n = 0, k = 0, slen, klen = key ? strlen(key) : 0;
    int in = 0, done = !key || !value, ok;

    if (!section || !file)
        return 0;
    slen = strlen(section);
    if ((f = fopen(file, "rb")))
    {
        char chunk[4096];
        size_t r;
        while ((r = fread(chunk, 1, sizeof(chunk), f)) > 0)
        {
            char *t = realloc(text, n + r);
            if (!t)
            {
                free(text);
                fclose(f);
                return 0;
            }
            memcpy((text = t) + n, chunk, r);
            n += r;
        }
        fclose(f);
    }
    if (!(out = malloc(n + slen + klen + (value ? strlen(value) : 0) + 8)))
    {
        free(text);
        return 0;
    }
    for (line = text; line && line < text + n; line = next)
    {
        const char *p = line;
        next = memchr(line, '\n', text + n - line);
        next = next ? next + 1 : text + n;
        while (p < next && (*p == ' ' || *p == '\t'))
            p++;
        if (p < next && *p == '[')
        {
            if (in && !done)
            {
                k += sprintf(out + k, "%s=%s\n", key, value);
                done = 1;
            }
            in = next - p > (ptrdiff_t)slen + 1 && strncasecmp(p + 1, section, slen) == 0 && p[slen + 1] == ']';
            if (in && !key)
                continue;
        }
        else if (in)
        {
            const char *q = p + klen;
            while (key && q < next && (*q == ' ' || *q == '\t'))
                q++;
            if (!key || (next - p > (ptrdiff_t)klen && strncasecmp(p, key, klen) == 0 && q < next && *q == '='))
            {
                if (!done)
                    k += sprintf(out + k, "%s=%s\n", key, value);
                done = 1;
                continue;
            }
        }
        memcpy(out + k, line, next - line);
        k += next - line;
    }
    if (!done)
    {
        if (k && out[k - 1] != '\n')
            out[k++] = '\n';
        if (!in)
            k += sprintf(out + k, "[%s]\n", section);
        k += sprintf(out + k, "%s=%s\n", key, value);
    }
    ok = (f = fopen(file, "wb")) && fwrite(out, 1, k, f) == k;
    if (f && fclose(f) != 0)
        ok = 0;
    free(text);
    free(out);
    return ok;
}
