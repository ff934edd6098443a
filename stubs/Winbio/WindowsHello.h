/* Windows Hello's face templates in the stand-ins (Winbio.c, ../DPFPApi/DPFPApi.c): the SIDs in
   WINBIO_FACE_ENROLLED, ';'-separated. */
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int windows_hello_face(const char *sid)
{
    const char *enrolled = getenv("WINBIO_FACE_ENROLLED");
    size_t length = strlen(sid);
    for (const char *p = enrolled; p && *p; p = strchr(p, ';') ? strchr(p, ';') + 1 : NULL)
        if (!strncasecmp(p, sid, length) && (p[length] == ';' || !p[length])) return 1;
    return 0;
}
