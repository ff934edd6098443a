/*
 * Stand-in for netapi32.dll: NetUserGetInfo level 11 answers for the local accounts Linux knows
 * (the name's domain part is dropped). Root and members of the sudo, wheel or admin groups are
 * administrators (USER_PRIV_ADMIN), other accounts users; an unknown account is NERR_UserNotFound.
 */
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NERR_Success 0
#define ERROR_INVALID_LEVEL 124
#define NERR_UserNotFound 2221
#define USER_PRIV_USER 1
#define USER_PRIV_ADMIN 2

static int in_group(const char *group, const struct passwd *pw)
{
    struct group *gr = getgrnam(group);
    if (!gr) return 0;
    if (gr->gr_gid == pw->pw_gid) return 1;
    for (char **member = gr->gr_mem; member && *member; member++)
        if (!strcmp(*member, pw->pw_name)) return 1;
    return 0;
}

/* USER_INFO_11: four string pointers, then usri11_priv. */
int32_t NetUserGetInfo(const void *server, const uint16_t *userName, uint32_t level, void **buffer)
{
    char name[256];
    size_t n = 0;
    (void)server;
    if (level != 11) return ERROR_INVALID_LEVEL;
    for (const uint16_t *c = userName; c && *c && n < sizeof name - 1; c++)
    {
        if (*c == '\\') n = 0;
        else name[n++] = (char)*c;
    }
    name[n] = 0;
    struct passwd *pw = getpwnam(name);
    if (!pw) return NERR_UserNotFound;
    char *info = calloc(1, 256);
    int32_t priv = pw->pw_uid == 0 || in_group("sudo", pw) || in_group("wheel", pw) || in_group("admin", pw) ? USER_PRIV_ADMIN : USER_PRIV_USER;
    memcpy(info + 4 * sizeof(void *), &priv, sizeof priv);
    *buffer = info;
    return NERR_Success;
}

int32_t NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}
