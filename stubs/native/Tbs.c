/*
 * Stand-in for Tbs.dll, the TPM Base Services: Tbsi_GetDeviceInfo reports the machine's TPM as
 * Linux describes it, the major version in <dir>/tpm_version_major, where <dir> is TBS_TPM_DEVICE
 * or /sys/class/tpm/tpm0. No TPM there: TBS_E_TPM_NOT_FOUND.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define TBS_SUCCESS 0
#define TBS_E_BAD_PARAMETER ((int32_t)0x80284002)
#define TBS_E_TPM_NOT_FOUND ((int32_t)0x8028400F)

/* TPM_DEVICE_INFO: structVersion, tpmVersion (1 = 1.2, 2 = 2.0), tpmInterfaceType, tpmImpRevision. */
int32_t Tbsi_GetDeviceInfo(uint32_t size, uint32_t *info)
{
    if (!info || size < 4 * sizeof(uint32_t)) return TBS_E_BAD_PARAMETER;
    const char *dir = getenv("TBS_TPM_DEVICE");
    char path[4096];
    snprintf(path, sizeof path, "%s/tpm_version_major", dir && *dir ? dir : "/sys/class/tpm/tpm0");
    FILE *f = fopen(path, "r");
    int major = 0;
    if (!f) return TBS_E_TPM_NOT_FOUND;
    if (fscanf(f, "%d", &major) != 1) major = 0;
    fclose(f);
    if (major < 1) return TBS_E_TPM_NOT_FOUND;
    info[0] = 1;
    info[1] = major >= 2 ? 2 : 1;
    info[2] = 1;
    info[3] = 0;
    return TBS_SUCCESS;
}
