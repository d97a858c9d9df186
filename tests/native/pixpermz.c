/*
 * Test double of the licence stand-in "pixpermz", built by the tests into their output folder in
 * place of the refusing stand-in. Like the stand-in it refuses every section, until a test grants
 * one with PixPermTestGrant, a call that only a test makes; a grant with no section withdraws all.
 */
#include <string.h>

static struct { char section[16]; unsigned int perms; } grants[8];

void PixPermTestGrant(const char *section, unsigned int perms)
{
    int i;
    if (!section || !*section) {
        memset(grants, 0, sizeof grants);
        return;
    }
    for (i = 0; i < 8; i++) {
        if (!grants[i].section[0] || strcmp(grants[i].section, section) == 0) {
            strncpy(grants[i].section, section, sizeof grants[i].section - 1);
            grants[i].perms = perms;
            return;
        }
    }
}

int GetSectionPerm(const char *section, unsigned int *perms)
{
    int i;
    if (!perms)
        return 0;
    *perms = 0;
    for (i = 0; section && i < 8; i++)
        if (grants[i].section[0] && strcmp(grants[i].section, section) == 0)
            *perms = grants[i].perms;
    return 0;
}
