/*
 * Stand-in for the native licence library "pixpermz" (outside code, not part of this project).
 * It always refuses: every section (PIXIP, PIXANNOT, ...) has no permissions, whatever is asked.
 */
int GetSectionPerm(const char *section, unsigned int *perms)
{
    (void)section;
    if (perms)
        *perms = 0;
    return 0;
}
