/*
 * Stand-in for Winbio.dll (the Windows Biometric Framework) as the face plug-in (007) and the
 * agent's face match (stubs/RenvaRa) call it; Mono loads it as libWinbio.so for "Winbio.dll".
 * There is no camera here: the device is described by the environment, as a test or the start
 * command sets it:
 *   WINBIO_FACE_UNITS     number of face units (none when unset)
 *   WINBIO_FACE_ENROLLED  SIDs whose face the units hold (Windows Hello), ';'-separated
 *   WINBIO_FACE_SAMPLES   what the camera captures, in turn, ','-separated: a reject detail
 *                         (0x..., a rejected capture) or the SID of the face in front of it
 * Units of other biometric types are not there.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "WindowsHello.h"

typedef int32_t HRESULT;
#define S_OK 0
#define E_INVALIDARG ((HRESULT)0x80070057)
#define WINBIO_E_UNSUPPORTED_FACTOR ((HRESULT)0x80098001)
#define WINBIO_E_INVALID_UNIT ((HRESULT)0x80098002)
#define WINBIO_E_NO_MATCH ((HRESULT)0x80098005)
#define WINBIO_E_CAPTURE_ABORTED ((HRESULT)0x80098006)
#define WINBIO_E_BAD_CAPTURE ((HRESULT)0x80098008)
#define FACIAL_FEATURES 2
#define ID_TYPE_SID 3

typedef struct {
    uint32_t id, pool, factor, sensor_subtype, capabilities;
    uint16_t device_instance_id[256], description[256], manufacturer[256], model[256], serial_number[256];
    uint32_t firmware_major, firmware_minor;
} unit_schema;

typedef struct { uint32_t type; uint32_t sid_size; uint8_t sid[68]; } identity;
typedef struct { char *samples, *next; } session;

static int face_units(void)
{
    const char *units = getenv("WINBIO_FACE_UNITS");
    return units ? atoi(units) : 0;
}

static void wide(uint16_t *to, const char *from)
{
    while ((*to++ = (unsigned char)*from++));
}

HRESULT WinBioEnumBiometricUnits(uint32_t factor, unit_schema **units, size_t *count)
{
    if (!units || !count) return E_INVALIDARG;
    *count = (factor & FACIAL_FEATURES) ? face_units() : 0;
    *units = *count ? calloc(*count, sizeof(unit_schema)) : NULL;
    for (size_t i = 0; i < *count; i++) {
        (*units)[i] = (unit_schema){ .id = i + 1, .pool = 1, .factor = FACIAL_FEATURES, .capabilities = 0xF };
        wide((*units)[i].description, "Face camera");
    }
    return S_OK;
}

HRESULT WinBioFree(void *address)
{
    free(address);
    return S_OK;
}

HRESULT WinBioOpenSession(uint32_t factor, uint32_t pool, uint32_t flags, void *units, uint32_t unitCount, void *database, session **handle)
{
    (void)pool; (void)flags; (void)units; (void)unitCount; (void)database;
    if (!handle) return E_INVALIDARG;
    if (factor != FACIAL_FEATURES) return WINBIO_E_UNSUPPORTED_FACTOR;
    if (face_units() <= 0) return WINBIO_E_INVALID_UNIT;
    const char *samples = getenv("WINBIO_FACE_SAMPLES");
    *handle = malloc(sizeof(session));
    (*handle)->next = (*handle)->samples = strdup(samples ? samples : "");
    return S_OK;
}

HRESULT WinBioCloseSession(session *handle)
{
    if (handle) { free(handle->samples); free(handle); }
    return S_OK;
}

static void sid_text(const uint8_t *sid, char *text)
{
    uint64_t authority = 0;
    for (int i = 2; i < 8; i++) authority = authority << 8 | sid[i];
    int n = sprintf(text, "S-%u-%llu", sid[0], (unsigned long long)authority);
    for (int i = 0; i < sid[1] && i < 15; i++) {
        uint32_t part;
        memcpy(&part, sid + 8 + 4 * i, 4);
        n += sprintf(text + n, "-%u", part);
    }
}

/* Captures the next sample: a rejected one gives its detail; a face matches when it is the given
   identity's and the units hold it. */
HRESULT WinBioVerify(session *handle, const identity *id, uint8_t subFactor, uint32_t *unitId, uint8_t *match, uint32_t *rejectDetail)
{
    (void)subFactor;
    if (!handle || !id || id->type != ID_TYPE_SID || !unitId || !match || !rejectDetail) return E_INVALIDARG;
    *unitId = 1; *match = 0; *rejectDetail = 0;
    if (!*handle->next) return WINBIO_E_CAPTURE_ABORTED;
    char sample[200], expected[200];
    size_t length = strcspn(handle->next, ",");
    snprintf(sample, sizeof sample, "%.*s", (int)length, handle->next);
    handle->next += length + (handle->next[length] == ',');
    if (!strncasecmp(sample, "0x", 2)) {
        *rejectDetail = (uint32_t)strtoul(sample, NULL, 16);
        return WINBIO_E_BAD_CAPTURE;
    }
    sid_text(id->sid, expected);
    *match = !strcasecmp(sample, expected) && windows_hello_face(sample);
    return *match ? S_OK : WINBIO_E_NO_MATCH;
}
