/*
 * Stand-in for the Windows version.dll calls that ZaldeRix makes (Proxy.GetFileVersion): a
 * library on Linux carries no version resource, so every file reports none.
 */
#include <stdint.h>

int32_t GetFileVersionInfoSize(const char *fileName, void *handle)
{
    (void)fileName; (void)handle;
    return 0;
}

int32_t GetFileVersionInfo(const char *fileName, int32_t handle, int32_t length, void *buffer)
{
    (void)fileName; (void)handle; (void)length; (void)buffer;
    return 0;
}

int32_t VerQueryValue(const void *block, const char *subBlock, void *buffer, void *length)
{
    (void)block; (void)subBlock; (void)buffer; (void)length;
    return 0;
}
