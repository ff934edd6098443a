/* Stand-in for the authentication engine library that 001's IntelMfaApi (and 032's Mfa) loads through the
   registry value ...\Intel Authenticate\Engine : ImagePath (a device engine that can't be had).
   It keeps what the provider hands it: the administrative credential (certificate and thumbprint)
   and the signed policy, which it accepts only once a credential is set. Its state outlives the
   handles, as the engine's service would, so the library stays loaded once opened. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

#define MFA_OK 0
#define MFA_FALSE 1
#define MFA_ERROR ((int)0xA0000000)
#define MFA_POLICY_ERROR (MFA_ERROR + 0x32)
#define MFA_INVALID_PARAMETER (MFA_ERROR + 0x35)

typedef struct { void *data; int size; } blob;

static blob certificate, thumbprint, policy;
static int handles;

static void pin(void) __attribute__((constructor));
static void pin(void)
{
    Dl_info self;
    if (dladdr((void *)pin, &self) && self.dli_fname != NULL)
        dlopen(self.dli_fname, RTLD_NOW | RTLD_NOLOAD | RTLD_NODELETE);
}

static void keep(blob *b, const void *data, int size)
{
    free(b->data);
    b->data = NULL;
    b->size = 0;
    if (data == NULL || size <= 0)
        return;
    b->data = malloc((size_t)size);
    memcpy(b->data, data, (size_t)size);
    b->size = size;
}

int InitializeMfa(void **hmfa)
{
    if (hmfa == NULL)
        return MFA_INVALID_PARAMETER;
    *hmfa = (void *)(long)++handles;
    return MFA_OK;
}

/* INIT_MFA_PARAMS (struct and client version): any version is served. */
int InitializeMfaEx(const void *params, void **hmfa)
{
    if (params == NULL)
        return MFA_INVALID_PARAMETER;
    return InitializeMfa(hmfa);
}

int FinalizeMfa(void *hmfa)
{
    return hmfa == NULL ? MFA_INVALID_PARAMETER : MFA_OK;
}

int SetAdministrativeCredential(void *hmfa, const void *p7b, int p7bSize, const void *tp, int tpSize)
{
    if (hmfa == NULL || p7b == NULL || p7bSize <= 0 || tp == NULL || tpSize <= 0)
        return MFA_INVALID_PARAMETER;
    keep(&certificate, p7b, p7bSize);
    keep(&thumbprint, tp, tpSize);
    return MFA_OK;
}

int SetSignedPolicy(void *hmfa, const void *signedPolicy, int size)
{
    if (hmfa == NULL || signedPolicy == NULL || size <= 0)
        return MFA_INVALID_PARAMETER;
    if (certificate.size == 0)
        return MFA_POLICY_ERROR;
    keep(&policy, signedPolicy, size);
    return MFA_OK;
}

int CheckPolicyIsInstalled(void *hmfa)
{
    if (hmfa == NULL)
        return MFA_INVALID_PARAMETER;
    return policy.size > 0 ? MFA_OK : MFA_FALSE;
}

int ResetMfa(void *hmfa)
{
    if (hmfa == NULL)
        return MFA_INVALID_PARAMETER;
    keep(&certificate, NULL, 0);
    keep(&thumbprint, NULL, 0);
    keep(&policy, NULL, 0);
    return MFA_OK;
}
