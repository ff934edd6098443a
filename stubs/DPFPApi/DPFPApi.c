/*
 * Stand-in for DPFPApi.dll, the client library of the authentication service. Mono loads it as
 * libDPFPApi.so for "DPFPApi.dll". It keeps what the service keeps: users with their password,
 * SID and enrolled credentials, secrets, authentication domains, policy settings (group policy,
 * local and default values) and authentication operations, and answers the calls that
 * NorteNor.Interop (038) and the RenvaRa/LanmeRel/DPTokens01Lib stand-ins make.
 *
 * State lives in a text file, DPFPAPI_STORE or ~/.dpfpapi.store, read at DPFPInit and written
 * after each change; operations live in memory. One line per record, fields tab-separated and
 * text hex-encoded (UTF-8):
 *   U <name> <sid> <password> <flags> <enrolled> <domains>   user; name is DOMAIN\sam
 *   K <user> <token> <data>                                   credential data of a token (hex bytes)
 *   S <user> <secret name> <value>                            secret
 *   D <name> <active> <read-only>                             authentication domain
 *   G <key> <source 0 group policy|1 local|2 default> <type 2 string|4 long|11 array> <value>
 * Token bits (credential types) follow NorteNor.Interop.CredentialTypes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define E_NOT_FOUND ((HRESULT)0x80070490)
#define E_NO_SUCH_USER ((HRESULT)0x80070525)
#define E_LOGON_FAILURE ((HRESULT)0x8007052E)
#define E_NONE_MAPPED ((HRESULT)0x80070534)
#define E_NO_SUCH_DOMAIN ((HRESULT)0x8007054B)
#define E_USER_EXISTS ((HRESULT)0x800708B0)
#define E_PASSWORD_POLICY ((HRESULT)0x800708C5)
#define E_SET_BY_POLICY ((HRESULT)0x800704EC)
#define E_SERVER_UNAVAILABLE ((HRESULT)0x800706BA)

enum { T_NONE = 0, T_STRING = 2, T_LONG = 4, T_LONGLONG = 10, T_ARRAY = 11 };
enum { N_DOMAIN_SAM = 3, N_SAM = 4, N_UPN = 6, N_SID = 8, N_ALTUS = 9 };
#define PASSWORD_BIT 0x1ULL
#define FACE_BIT 0x40ULL

static const struct { GUID id; uint64_t bit; const char *name; } tokens[] = {
    { {0x416E8E7A, 0xCC3A, 0x4F3B, {0x8D, 0x0B, 0x70, 0x23, 0xBB, 0x2E, 0x3D, 0xE5}}, 0x1, "Password" },
    { {0x13646B11, 0x6C11, 0x42AD, {0x99, 0x0F, 0x57, 0x37, 0xE3, 0x8F, 0x41, 0xD8}}, 0x2, "Fingerprint" },
    { {0xCB566B91, 0x9D0E, 0x44A1, {0x93, 0x23, 0xEC, 0xBE, 0x3F, 0xF5, 0x5C, 0x9D}}, 0x4, "Smart card" },
    { {0x611D9C74, 0x592C, 0x4C9D, {0xAE, 0x8F, 0xDB, 0xC0, 0x10, 0x83, 0xBF, 0xB3}}, 0x8, "Contactless card" },
    { {0x88C9B624, 0xBA20, 0x44CD, {0x9E, 0x00, 0x53, 0x66, 0x0D, 0x68, 0x65, 0xAB}}, 0x10, "Proximity card" },
    { {0xB4EF3639, 0xE115, 0x42C2, {0x93, 0xFE, 0x31, 0xA5, 0x92, 0xD3, 0x2C, 0x89}}, 0x20, "Bluetooth" },
    { {0xBB586688, 0xC793, 0x40A1, {0x83, 0x94, 0xD1, 0x46, 0xD7, 0xBD, 0x1B, 0x47}}, 0x40, "Face" },
    { {0xEF9CDC90, 0x7A56, 0x480D, {0xAA, 0xED, 0x7B, 0x5A, 0x2D, 0xFB, 0x9A, 0xD1}}, 0x80, "PIN" },
    { {0x1EA3F6F4, 0x2C39, 0x45B3, {0x97, 0x1F, 0xE7, 0xC2, 0x82, 0xD0, 0xF1, 0x3E}}, 0x100, "Spare key" },
    { {0x5D4862E6, 0xE8EB, 0x4B18, {0xB2, 0x2A, 0xDB, 0x1F, 0x5E, 0xD8, 0x2C, 0x71}}, 0x200, "Virtual smart card" },
};
#define TOKEN_COUNT (sizeof(tokens) / sizeof(tokens[0]))

static const char *domain_names[] = { "OS", "FVE", "BIOS" };
#define DOMAIN_COUNT 3

typedef struct { char *name, *sid, *password; uint32_t flags, domains; uint64_t enrolled; } user_t;
typedef struct { char *user, *name, *value; } secret_t;
typedef struct { char *key; int has[3]; int type[3]; char *value[3]; } setting_t;
typedef struct { uint32_t handle; char *user; uint64_t verified; } operation_t;
typedef struct { char *user; int token; char *data; } credential_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized;
static user_t *users; static int user_count;
static secret_t *secrets; static int secret_count;
static credential_t *credentials; static int credential_count;
static setting_t *settings; static int setting_count;
static operation_t *operations; static int operation_count;
static uint32_t next_handle = 0x100;
static int domain_active[DOMAIN_COUNT], domain_readonly[DOMAIN_COUNT];

/* ---- text helpers ---- */

static char *w2u(const WCHAR *w)
{
    size_t n = 0, o = 0;
    if (!w) return NULL;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint16_t c = w[i];
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

static WCHAR *u2w_at(const char *s, WCHAR *w)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t o = 0;
    while (*p) {
        if (*p < 0x80) w[o++] = *p++;
        else if ((*p & 0xE0) == 0xC0) { w[o++] = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F); p += 2; }
        else { w[o++] = ((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
    }
    w[o] = 0;
    return w;
}

static WCHAR *u2w(const char *s) { return u2w_at(s, malloc((strlen(s) + 1) * sizeof(WCHAR))); }
static size_t wbytes(const char *s) { return (strlen(s) + 1) * sizeof(WCHAR); }

static char *hex(const char *s)
{
    char *h = malloc(strlen(s) * 2 + 2);
    size_t i = 0;
    for (; s[i]; i++) sprintf(h + i * 2, "%02x", (unsigned char)s[i]);
    h[i * 2] = 0;
    if (!i) strcpy(h, "-");
    return h;
}

static char *unhex(const char *h)
{
    size_t n = strcmp(h, "-") ? strlen(h) / 2 : 0;
    char *s = malloc(n + 1);
    for (size_t i = 0; i < n; i++) { unsigned v; sscanf(h + i * 2, "%2x", &v); s[i] = (char)v; }
    s[n] = 0;
    return s;
}

static void set_str(char **field, const char *value) { free(*field); *field = strdup(value); }

/* ---- users ---- */

static const char *sam_part(const char *name) { const char *b = strchr(name, '\\'); return b ? b + 1 : name; }

static user_t *find_user(const char *name, int type)
{
    for (int i = 0; i < user_count; i++) {
        user_t *u = &users[i];
        const char *sam = sam_part(u->name);
        if (type == N_SID) { if (!strcasecmp(u->sid, name)) return u; continue; }
        if (type == N_UPN) {
            const char *at = strchr(name, '@');
            size_t dl = sam - u->name ? (size_t)(sam - u->name - 1) : 0;
            if (at && (size_t)(at - name) == strlen(sam) && !strncasecmp(name, sam, at - name)
                && (!dl || !strncasecmp(at + 1, u->name, dl)))
                return u;
            continue;
        }
        if (strchr(name, '\\') ? !strcasecmp(u->name, name) : !strcasecmp(sam, name)) return u;
    }
    return NULL;
}

static user_t *find_user_w(const WCHAR *name, int type)
{
    char *n = w2u(name);
    user_t *u = n ? find_user(n, type) : NULL;
    free(n);
    return u;
}

static char *translate(user_t *u, int type)
{
    char buffer[600];
    const char *sam = sam_part(u->name);
    switch (type) {
    case N_DOMAIN_SAM: return strdup(u->name);
    case N_SAM: case N_ALTUS: return strdup(sam);
    case N_SID: return strdup(u->sid);
    case N_UPN:
        if (sam == u->name) return strdup(sam);
        snprintf(buffer, sizeof buffer, "%s@%.*s", sam, (int)(sam - u->name - 1), u->name);
        for (char *p = strchr(buffer, '@'); *p; p++) if (*p >= 'A' && *p <= 'Z') *p += 32;
        return strdup(buffer);
    default: return NULL;
    }
}

static int password_meets_policy(const char *p)
{
    int upper = 0, lower = 0, digit = 0;
    for (const char *c = p; *c; c++) {
        upper |= *c >= 'A' && *c <= 'Z'; lower |= *c >= 'a' && *c <= 'z'; digit |= *c >= '0' && *c <= '9';
    }
    return strlen(p) >= 8 && upper && lower && digit && p[0] != ' ' && p[strlen(p) - 1] != ' ';
}

static void remove_credential(int i)
{
    free(credentials[i].user); free(credentials[i].data);
    credentials[i] = credentials[--credential_count];
}

static credential_t *find_credential(const char *user, int token)
{
    for (int i = 0; i < credential_count; i++)
        if (credentials[i].token == token && !strcasecmp(credentials[i].user, user)) return &credentials[i];
    return NULL;
}

static char *bytes_hex(const uint8_t *data, int size)
{
    char *h = malloc(size * 2 + 2);
    for (int i = 0; i < size; i++) sprintf(h + i * 2, "%02x", data[i]);
    strcpy(h + size * 2, size ? "" : "-");
    return h;
}

static void remove_user(user_t *u)
{
    for (int i = credential_count - 1; i >= 0; i--)
        if (!strcasecmp(credentials[i].user, u->name)) remove_credential(i);
    for (int i = secret_count - 1; i >= 0; i--)
        if (!strcasecmp(secrets[i].user, u->name)) {
            free(secrets[i].user); free(secrets[i].name); free(secrets[i].value);
            secrets[i] = secrets[--secret_count];
        }
    free(u->name); free(u->sid); free(u->password);
    *u = users[--user_count];
}

/* ---- settings ---- */

static setting_t *find_setting(const char *key, int create)
{
    for (int i = 0; i < setting_count; i++)
        if (!strcasecmp(settings[i].key, key)) return &settings[i];
    if (!create) return NULL;
    settings = realloc(settings, sizeof(setting_t) * (setting_count + 1));
    setting_t *s = &settings[setting_count++];
    memset(s, 0, sizeof *s);
    s->key = strdup(key);
    return s;
}

static void set_setting(const char *key, int source, int type, const char *value)
{
    setting_t *s = find_setting(key, 1);
    s->has[source] = 1; s->type[source] = type;
    set_str(&s->value[source], value);
}

/* The effective source of a setting (group policy, then local, then default), or -1. */
static int effective_source(setting_t *s, int default_only)
{
    if (!s) return -1;
    if (default_only) return s->has[2] ? 2 : -1;
    for (int i = 0; i < 3; i++) if (s->has[i]) return i;
    return -1;
}

static int parse_array(const char *text, uint64_t *out, int max)
{
    int n = 0;
    for (const char *p = text; *p && n < max; ) {
        out[n++] = strtoull(p, (char **)&p, 10);
        if (*p == ',') p++;
    }
    return n;
}

/* ---- store file ---- */

static const char *store_path(void)
{
    static char path[1024];
    const char *env = getenv("DPFPAPI_STORE");
    if (env && *env) return env;
    snprintf(path, sizeof path, "%s/.dpfpapi.store", getenv("HOME") ? getenv("HOME") : "/tmp");
    return path;
}

static void clear_store(void)
{
    while (user_count) remove_user(&users[0]);
    while (credential_count) remove_credential(0);
    while (secret_count) { secret_count--; free(secrets[secret_count].user); free(secrets[secret_count].name); free(secrets[secret_count].value); }
    for (int i = 0; i < setting_count; i++) { free(settings[i].key); for (int j = 0; j < 3; j++) free(settings[i].value[j]); }
    setting_count = 0;
}

static void save_store(void)
{
    FILE *f = fopen(store_path(), "w");
    if (!f) return;
    for (int i = 0; i < user_count; i++) {
        char *n = hex(users[i].name), *s = hex(users[i].sid), *p = hex(users[i].password);
        fprintf(f, "U\t%s\t%s\t%s\t%u\t%llu\t%u\n", n, s, p, users[i].flags, (unsigned long long)users[i].enrolled, users[i].domains);
        free(n); free(s); free(p);
    }
    for (int i = 0; i < credential_count; i++) {
        char *u = hex(credentials[i].user);
        fprintf(f, "K\t%s\t%d\t%s\n", u, credentials[i].token, credentials[i].data);
        free(u);
    }
    for (int i = 0; i < secret_count; i++) {
        char *u = hex(secrets[i].user), *n = hex(secrets[i].name), *v = hex(secrets[i].value);
        fprintf(f, "S\t%s\t%s\t%s\n", u, n, v);
        free(u); free(n); free(v);
    }
    for (int i = 0; i < DOMAIN_COUNT; i++)
        fprintf(f, "D\t%s\t%d\t%d\n", domain_names[i], domain_active[i], domain_readonly[i]);
    for (int i = 0; i < setting_count; i++)
        for (int j = 0; j < 3; j++)
            if (settings[i].has[j]) {
                char *k = hex(settings[i].key), *v = hex(settings[i].value[j]);
                fprintf(f, "G\t%s\t%d\t%d\t%s\n", k, j, settings[i].type[j], v);
                free(k); free(v);
            }
    fclose(f);
}

static void load_store(void)
{
    char line[8192], a[4096], b[4096], c[4096];
    unsigned x, y, z; unsigned long long e;
    clear_store();
    FILE *f = fopen(store_path(), "r");
    if (!f) {
        /* A new service: Windows logon on, the pre-boot domains off, password-only policies. */
        domain_active[0] = 1; domain_readonly[0] = 0;
        domain_active[1] = 0; domain_readonly[1] = 0;
        domain_active[2] = 0; domain_readonly[2] = 1;
        set_setting("LogonPolicyUser", 2, T_ARRAY, "1");
        set_setting("RuntimePolicyUser", 2, T_ARRAY, "1");
        save_store();
        return;
    }
    while (fgets(line, sizeof line, f)) {
        if (sscanf(line, "U\t%4095s\t%4095s\t%4095s\t%u\t%llu\t%u", a, b, c, &x, &e, &y) == 6) {
            users = realloc(users, sizeof(user_t) * (user_count + 1));
            users[user_count++] = (user_t){ unhex(a), unhex(b), unhex(c), x, y, e };
        } else if (sscanf(line, "K\t%4095s\t%u\t%4095s", a, &x, b) == 3) {
            credentials = realloc(credentials, sizeof(credential_t) * (credential_count + 1));
            credentials[credential_count++] = (credential_t){ unhex(a), (int)x, strdup(b) };
        } else if (sscanf(line, "S\t%4095s\t%4095s\t%4095s", a, b, c) == 3) {
            secrets = realloc(secrets, sizeof(secret_t) * (secret_count + 1));
            secrets[secret_count++] = (secret_t){ unhex(a), unhex(b), unhex(c) };
        } else if (sscanf(line, "D\t%4095s\t%u\t%u", a, &x, &y) == 3) {
            for (int i = 0; i < DOMAIN_COUNT; i++)
                if (!strcmp(a, domain_names[i])) { domain_active[i] = x; domain_readonly[i] = y; }
        } else if (sscanf(line, "G\t%4095s\t%u\t%u\t%4095s", a, &x, &z, b) == 4 && x < 3) {
            char *k = unhex(a), *v = unhex(b);
            set_setting(k, x, z, v);
            free(k); free(v);
        }
    }
    fclose(f);
}

/* ---- operations ---- */

static operation_t *find_operation(uint32_t handle)
{
    for (int i = 0; i < operation_count; i++) if (operations[i].handle == handle) return &operations[i];
    return NULL;
}

static user_t *operation_user(uint32_t handle)
{
    operation_t *o = find_operation(handle);
    return o ? find_user(o->user, N_DOMAIN_SAM) : NULL;
}

static int token_index(const GUID *id)
{
    for (size_t i = 0; i < TOKEN_COUNT; i++) if (!memcmp(&tokens[i].id, id, sizeof(GUID))) return (int)i;
    return -1;
}

#define LOCKED(body) do { pthread_mutex_lock(&lock); HRESULT hr_ = (body); pthread_mutex_unlock(&lock); return hr_; } while (0)

/* ---- exports: service ---- */

static HRESULT init(void) { load_store(); initialized = 1; return S_OK; }
HRESULT DPFPInit(void) { LOCKED(init()); }
HRESULT DPFPTerm(void) { initialized = 0; return S_OK; }
HRESULT DPFPBufferFree(void *p) { free(p); return S_OK; }

/* A policy writer tells the service that an application's policy changed: it reads its store again. */
HRESULT DPFPAppPolicyChanged(int policySource, const WCHAR *dataId)
{
    (void)policySource; (void)dataId;
    LOCKED((load_store(), S_OK));
}

HRESULT DPFPCheckServiceAvailable(const WCHAR *userName, int nameType)
{
    (void)userName; (void)nameType;
    return initialized ? S_OK : E_SERVER_UNAVAILABLE;
}

/* ---- exports: tokens ---- */

HRESULT DPFPTokenEnum(uint32_t *count, GUID **ids)
{
    *ids = malloc(sizeof(GUID) * TOKEN_COUNT);
    for (size_t i = 0; i < TOKEN_COUNT; i++) (*ids)[i] = tokens[i].id;
    *count = TOKEN_COUNT;
    return S_OK;
}

/* DP_AUTHENTICATION_TOKEN_INFO_1: 128-character name, credential type at 256, capability at 264. */
HRESULT DPFPTokenGetInfo(const GUID *id, uint32_t level, void **info)
{
    int t = token_index(id);
    if (t < 0 || level != 1) return E_INVALIDARG;
    uint8_t *p = calloc(1, 272);
    u2w_at(tokens[t].name, (WCHAR *)p);
    memcpy(p + 256, &tokens[t].bit, 8);
    *(int32_t *)(p + 264) = 1;
    *info = p;
    return S_OK;
}

static HRESULT token_is_enrolled(const GUID *id, const WCHAR *userName, int nameType)
{
    int t = token_index(id);
    user_t *u = find_user_w(userName, nameType);
    return t >= 0 && u && (u->enrolled & tokens[t].bit) ? S_OK : S_FALSE;
}
HRESULT DPFPTokenIsEnrolled(const GUID *id, const WCHAR *userName, int nameType) { LOCKED(token_is_enrolled(id, userName, nameType)); }

/*
 * Password: DP_PASSWORD_AUTH_INFO, a keyboard layout, then Password and OldPassword of 256
 * characters each. Other tokens: the credential data must be the data enrolled.
 */
static HRESULT token_authenticate(const GUID *id, uint32_t handle, int size, const uint8_t *data)
{
    int t = token_index(id);
    operation_t *o = find_operation(handle);
    user_t *u = operation_user(handle);
    if (!o || !u || t < 0) return E_INVALIDARG;
    if (tokens[t].bit == FACE_BIT) {
        /* Face: the data is the SID whose face Windows Hello matched (the RenvaRa stand-in's match). */
        char *sid = size > 0 && data ? w2u((const WCHAR *)data) : strdup("");
        int ok = (u->enrolled & FACE_BIT) && !strcasecmp(sid, u->sid);
        free(sid);
        if (!ok) return E_LOGON_FAILURE;
        o->verified |= FACE_BIT;
        return S_OK;
    }
    if (tokens[t].bit != PASSWORD_BIT) {
        credential_t *c = find_credential(u->name, t);
        char *given = bytes_hex(data, size > 0 && data ? size : 0);
        int ok = c && (u->enrolled & tokens[t].bit) && !strcmp(c->data, given);
        free(given);
        if (!ok) return E_LOGON_FAILURE;
        o->verified |= tokens[t].bit;
        return S_OK;
    }
    if (size < 516) return E_INVALIDARG;
    char *password = w2u((const WCHAR *)(data + 4));
    int ok = (u->enrolled & PASSWORD_BIT) && !strcmp(password, u->password);
    free(password);
    if (!ok) return E_LOGON_FAILURE;
    o->verified |= PASSWORD_BIT;
    return S_OK;
}
static void (*agent_verified)(uint32_t handle);

/* A verified credential is told to the agent (below), outside the lock, so that it can read the operation. */
static HRESULT verified(HRESULT hr, uint32_t handle)
{
    if (hr == S_OK && agent_verified) agent_verified(handle);
    return hr;
}
static HRESULT authenticate(const GUID *id, uint32_t handle, int size, const uint8_t *data) { LOCKED(token_authenticate(id, handle, size, data)); }
HRESULT DPFPTokenAuthenticate(const GUID *id, uint32_t handle, int size, const uint8_t *data, int *outSize, void **outData)
{
    if (outSize) *outSize = 0;
    if (outData) *outData = NULL;
    return verified(authenticate(id, handle, size, data), handle);
}

/*
 * Password: a new password needs the current one in OldPassword (none when the user has no
 * password); an empty OldPassword resets it, and an empty Password makes a random one. Other
 * tokens keep their credential data.
 */
static HRESULT token_enroll(const GUID *id, uint32_t handle, int size, const uint8_t *data)
{
    int t = token_index(id);
    user_t *u = operation_user(handle);
    if (t < 0 || !u) return E_INVALIDARG;
    if (tokens[t].bit == PASSWORD_BIT) {
        if (size < 1028) return E_INVALIDARG;
        char *password = w2u((const WCHAR *)(data + 4)), *old = w2u((const WCHAR *)(data + 516));
        HRESULT hr = S_OK;
        if (!*password) {
            snprintf(password = realloc(password, 32), 32, "Rnd%08xA1", (unsigned)rand());
            u->flags = (u->flags & ~3u) | 2u;
        } else if (*old && strcmp(old, u->password)) hr = E_LOGON_FAILURE;
        else if (!password_meets_policy(password)) hr = E_PASSWORD_POLICY;
        else u->flags &= ~3u;
        if (hr == S_OK) set_str(&u->password, password);
        free(password); free(old);
        if (hr != S_OK) return hr;
    } else {
        credential_t *c = find_credential(u->name, t);
        if (!c) {
            credentials = realloc(credentials, sizeof(credential_t) * (credential_count + 1));
            c = &credentials[credential_count++];
            *c = (credential_t){ strdup(u->name), t, NULL };
        }
        free(c->data);
        c->data = bytes_hex(data, size > 0 && data ? size : 0);
    }
    u->enrolled |= tokens[t].bit;
    save_store();
    return S_OK;
}
HRESULT DPFPTokenEnroll(const GUID *id, uint32_t handle, int size, const uint8_t *data, int *outSize, void **outData)
{
    if (outSize) *outSize = 0;
    if (outData) *outData = NULL;
    LOCKED(token_enroll(id, handle, size, data));
}

static HRESULT token_delete(const GUID *id, uint32_t handle)
{
    int t = token_index(id);
    user_t *u = operation_user(handle);
    if (t < 0 || !u) return E_INVALIDARG;
    if (!(u->enrolled & tokens[t].bit)) return E_NOT_FOUND;
    u->enrolled &= ~tokens[t].bit;
    for (int i = credential_count - 1; i >= 0; i--)
        if (credentials[i].token == t && !strcasecmp(credentials[i].user, u->name)) remove_credential(i);
    save_store();
    return S_OK;
}
HRESULT DPFPTokenDelete(const GUID *id, uint32_t handle) { LOCKED(token_delete(id, handle)); }

/*
 * Token passthrough: the face token's action 1024 (WH_IS_ENROLLED, data the UTF-16 SID) answers
 * whether Windows Hello holds the SID's face (as the Winbio stand-in keeps it).
 */
#include "../Winbio/WindowsHello.h"
HRESULT DPFPTokenPassthrough(const GUID *id, int action, int inSize, const uint8_t *in, int *outSize, void **outData)
{
    if (outSize) *outSize = 0;
    if (outData) *outData = NULL;
    int t = token_index(id);
    if (t < 0 || tokens[t].bit != FACE_BIT || action != 1024 || !in || inSize < 2) return E_INVALIDARG;
    char *sid = w2u((const WCHAR *)in);
    HRESULT hr = windows_hello_face(sid) ? S_OK : S_FALSE;
    free(sid);
    return hr;
}

/* ---- exports: users ---- */

static uint8_t *policy_info(const char *key, uint32_t prefix0, int count_at, uint32_t *size)
{
    uint64_t values[64];
    setting_t *s = find_setting(key, 0);
    int source = effective_source(s, 0);
    int n = source < 0 ? 0 : parse_array(s->value[source], values, 64);
    uint8_t *p = calloc(1, 8 + 8 * n);
    *(uint32_t *)p = prefix0;
    *(uint32_t *)(p + count_at) = n;
    memcpy(p + 8, values, 8 * n);
    *size = 8 + 8 * n;
    return p;
}

/* Level 4: flags and logon policy; level 5: session policy; level 6: VPN policy. */
static HRESULT get_user_info(const WCHAR *userName, int nameType, uint32_t level, void **info)
{
    uint32_t size;
    user_t *u = find_user_w(userName, nameType);
    if (!u) return E_NO_SUCH_USER;
    if (level == 4) *info = policy_info("LogonPolicyUser", u->flags, 4, &size);
    else if (level == 5) *info = policy_info("RuntimePolicyUser", 0, 0, &size);
    else if (level == 6) *info = policy_info("VpnPolicyUser", 0, 0, &size);
    else return E_INVALIDARG;
    return S_OK;
}
HRESULT DPFPGetUserInfo(const WCHAR *userName, int nameType, uint32_t level, void **info) { LOCKED(get_user_info(userName, nameType, level, info)); }

/* A new user's RID is one more than the highest in use (1000 for the first), so no two users share a SID. */
static long next_rid(void)
{
    long rid = 999;
    for (int i = 0; i < user_count; i++) {
        const char *dash = strrchr(users[i].sid, '-');
        if (dash && strtol(dash + 1, NULL, 10) > rid) rid = strtol(dash + 1, NULL, 10);
    }
    return rid + 1;
}

static HRESULT create_user(const WCHAR *userName, int nameType, const WCHAR *password)
{
    char *name = w2u(userName), *pwd = w2u(password), sid[64], canonical[600];
    HRESULT hr = S_OK;
    if (!name || !*name || !pwd) hr = E_INVALIDARG;
    else if (find_user(name, nameType)) hr = E_USER_EXISTS;
    else if (!password_meets_policy(pwd)) hr = E_PASSWORD_POLICY;
    else {
        char *at = nameType == N_UPN ? strchr(name, '@') : NULL;
        if (at) {
            *at = 0;
            char *dot = strchr(at + 1, '.');
            if (dot) *dot = 0;
            for (char *p = at + 1; *p; p++) if (*p >= 'a' && *p <= 'z') *p -= 32;
            snprintf(canonical, sizeof canonical, "%s\\%s", at + 1, name);
        } else snprintf(canonical, sizeof canonical, "%s", name);
        snprintf(sid, sizeof sid, "S-1-5-21-3623811015-3361044348-30300820-%ld", next_rid());
        users = realloc(users, sizeof(user_t) * (user_count + 1));
        users[user_count++] = (user_t){ strdup(canonical), strdup(sid), strdup(pwd), 0, 1u, PASSWORD_BIT };
        save_store();
    }
    free(name); free(pwd);
    return hr;
}
HRESULT DPFPCreateUser(const WCHAR *userName, int nameType, const WCHAR *password) { LOCKED(create_user(userName, nameType, password)); }

/* No domain removes the user from the service; a domain removes it from that domain only. */
static HRESULT delete_user(const WCHAR *domainName, const WCHAR *userName, int nameType)
{
    user_t *u = find_user_w(userName, nameType);
    if (!u) return E_NO_SUCH_USER;
    if (!domainName) remove_user(u);
    else {
        char *d = w2u(domainName);
        for (int i = 0; i < DOMAIN_COUNT; i++) if (!strcmp(d, domain_names[i])) u->domains &= ~(1u << i);
        free(d);
    }
    save_store();
    return S_OK;
}
HRESULT DPFPAuthDomainDeleteUser(const WCHAR *domainName, const WCHAR *userName, int nameType) { LOCKED(delete_user(domainName, userName, nameType)); }

static HRESULT translate_name(const WCHAR *userName, int from, int to, WCHAR **out)
{
    user_t *u = find_user_w(userName, from);
    char *name = u ? translate(u, to) : NULL;
    if (!name) return E_NONE_MAPPED;
    *out = u2w(name);
    free(name);
    return S_OK;
}
HRESULT DPFPTranslateName(const WCHAR *userName, int from, int to, WCHAR **out) { LOCKED(translate_name(userName, from, to, out)); }

/* ---- exports: secrets ---- */

static secret_t *find_secret(const char *user, const char *name)
{
    for (int i = 0; i < secret_count; i++)
        if (!strcasecmp(secrets[i].user, user) && !strcmp(secrets[i].name, name)) return &secrets[i];
    return NULL;
}

typedef struct { int32_t size; void *data; } blob_t;

static HRESULT read_secret(uint32_t handle, const WCHAR *secretName, blob_t *blob)
{
    user_t *u = operation_user(handle);
    char *name = w2u(secretName);
    secret_t *s = u && name ? find_secret(u->name, name) : NULL;
    free(name);
    if (!u) return E_INVALIDARG;
    if (!s) return E_FILE_NOT_FOUND;
    blob->data = u2w(s->value);
    blob->size = (int32_t)wbytes(s->value);
    return S_OK;
}
HRESULT DPFPReadSecretContent(uint32_t handle, const WCHAR *secretName, blob_t *blob) { LOCKED(read_secret(handle, secretName, blob)); }

static HRESULT write_secret(uint32_t handle, const WCHAR *secretName, const blob_t *blob)
{
    user_t *u = operation_user(handle);
    if (!u || !secretName || !blob->data) return E_INVALIDARG;
    char *name = w2u(secretName), *value = w2u(blob->data);
    secret_t *s = find_secret(u->name, name);
    if (!s) {
        secrets = realloc(secrets, sizeof(secret_t) * (secret_count + 1));
        s = &secrets[secret_count++];
        *s = (secret_t){ strdup(u->name), strdup(name), NULL };
    }
    set_str(&s->value, value);
    free(name); free(value);
    save_store();
    return S_OK;
}
HRESULT DPFPWriteSecretContent(uint32_t handle, const WCHAR *secretName, const blob_t *blob) { LOCKED(write_secret(handle, secretName, blob)); }

static HRESULT secret_exists(const WCHAR *userName, int nameType, const WCHAR *secretName)
{
    user_t *u = find_user_w(userName, nameType);
    char *name = w2u(secretName);
    int found = u && name && find_secret(u->name, name);
    free(name);
    return found;
}
HRESULT DPFPDoesSecretExist(const WCHAR *userName, int nameType, const WCHAR *secretName) { LOCKED(secret_exists(userName, nameType, secretName)); }

static HRESULT delete_secret(uint32_t handle, const WCHAR *secretName)
{
    user_t *u = operation_user(handle);
    char *name = w2u(secretName);
    secret_t *s = u && name ? find_secret(u->name, name) : NULL;
    free(name);
    if (!u) return E_INVALIDARG;
    if (!s) return E_FILE_NOT_FOUND;
    free(s->user); free(s->name); free(s->value);
    *s = secrets[--secret_count];
    save_store();
    return S_OK;
}
HRESULT DPFPDeleteSecret(uint32_t handle, const WCHAR *secretName) { LOCKED(delete_secret(handle, secretName)); }

/* ---- exports: authentication domains ---- */

/* One block: the pointer table, then the strings it points to. */
static WCHAR **string_table(const char **names, int count)
{
    size_t size = sizeof(WCHAR *) * count;
    for (int i = 0; i < count; i++) size += wbytes(names[i]);
    WCHAR **table = malloc(size ? size : 1);
    WCHAR *text = (WCHAR *)(table + count);
    for (int i = 0; i < count; i++) { table[i] = u2w_at(names[i], text); text += strlen(names[i]) + 1; }
    return table;
}

static int domain_index(const WCHAR *domainName)
{
    char *d = w2u(domainName);
    int index = -1;
    for (int i = 0; d && i < DOMAIN_COUNT; i++) if (!strcmp(d, domain_names[i])) index = i;
    free(d);
    return index;
}

HRESULT DPFPAuthDomainEnum(int *count, WCHAR ***names)
{
    *names = string_table(domain_names, DOMAIN_COUNT);
    *count = DOMAIN_COUNT;
    return S_OK;
}

/* DP_DOMAIN_INFO_0; S_OK for a domain that cannot be changed, S_FALSE for one that can. */
static HRESULT domain_get_info(const WCHAR *domainName, uint32_t level, void **info)
{
    int d = domain_index(domainName);
    if (d < 0 || level != 0) return E_NO_SUCH_DOMAIN;
    int32_t *p = malloc(sizeof(int32_t));
    *p = domain_active[d];
    *info = p;
    return domain_readonly[d] ? S_OK : S_FALSE;
}
HRESULT DPFPAuthDomainGetInfo(const WCHAR *domainName, uint32_t level, void **info) { LOCKED(domain_get_info(domainName, level, info)); }

/* A refused change is reported as text in *error. */
static HRESULT domain_set_info(const WCHAR *domainName, uint32_t level, const int32_t *info, WCHAR **error)
{
    char message[128];
    int d = domain_index(domainName);
    *error = NULL;
    if (d < 0 || level != 0) return E_NO_SUCH_DOMAIN;
    if (domain_readonly[d]) {
        snprintf(message, sizeof message, "Authentication domain %s can not be changed.", domain_names[d]);
        *error = u2w(message);
        return S_OK;
    }
    domain_active[d] = *info != 0;
    save_store();
    return S_OK;
}
HRESULT DPFPAuthDomainSetInfo(const WCHAR *domainName, uint32_t level, const int32_t *info, WCHAR **error) { LOCKED(domain_set_info(domainName, level, info, error)); }

static HRESULT domain_users(const WCHAR *domainName, int *count, WCHAR ***names)
{
    int d = domain_index(domainName), n = 0;
    if (d < 0) return E_NO_SUCH_DOMAIN;
    const char **list = malloc(sizeof(char *) * (user_count + 1));
    for (int i = 0; i < user_count; i++) if (users[i].domains & (1u << d)) list[n++] = users[i].name;
    *names = string_table(list, n);
    *count = n;
    free(list);
    return S_OK;
}
HRESULT DPFPAuthDomainEnumUsers(const WCHAR *domainName, int *count, WCHAR ***names) { LOCKED(domain_users(domainName, count, names)); }

/* ---- exports: policy settings ---- */

/* DP_SERVER_INFO_EX: item id, HRESULT (the source in and out), DP_VARIANT at 16 (value at 24/32). */
typedef struct { WCHAR *id; int32_t hr; uint32_t pad; uint32_t type; uint32_t pad2; union { int64_t ll; void *ptr; uint32_t count; } value; void *items; } server_info_t;
typedef struct { uint32_t type; uint32_t pad; int64_t value; int64_t pad2; } variant_t;

static HRESULT get_settings(uint32_t count, server_info_t *items)
{
    for (uint32_t i = 0; i < count; i++) {
        server_info_t *item = &items[i];
        char *key = w2u(item->id);
        setting_t *s = key ? find_setting(key, 0) : NULL;
        int source = effective_source(s, item->hr == 2);
        free(key);
        item->type = T_NONE;
        if (source < 0) { item->hr = E_FILE_NOT_FOUND; continue; }
        item->hr = source;
        item->type = s->type[source];
        if (item->type == T_LONG) item->value.ll = strtoll(s->value[source], NULL, 10);
        else if (item->type == T_STRING) item->value.ptr = u2w(s->value[source]);
        else if (item->type == T_ARRAY) {
            uint64_t values[64];
            int n = parse_array(s->value[source], values, 64);
            variant_t *array = calloc(n ? n : 1, sizeof(variant_t));
            for (int j = 0; j < n; j++) { array[j].type = T_LONGLONG; array[j].value = (int64_t)values[j]; }
            item->value.count = n;
            item->items = array;
        }
    }
    return S_OK;
}
HRESULT DPFPGetPolicySettingsEx(uint32_t count, server_info_t *items) { LOCKED(get_settings(count, items)); }

/* Writes the local value; HRESULT 1 with no value deletes it. Group policy values win. */
static HRESULT set_settings(uint32_t count, server_info_t *items)
{
    char text[2048];
    for (uint32_t i = 0; i < count; i++) {
        server_info_t *item = &items[i];
        char *key = w2u(item->id);
        if (!key) continue;
        setting_t *s = find_setting(key, 1);
        if (s->has[0]) { item->hr = E_SET_BY_POLICY; free(key); continue; }
        if (item->type == T_NONE && item->hr == 1) { s->has[1] = 0; item->hr = S_OK; free(key); continue; }
        text[0] = 0;
        if (item->type == T_LONG) snprintf(text, sizeof text, "%lld", (long long)item->value.ll);
        else if (item->type == T_STRING) { char *v = w2u(item->value.ptr); snprintf(text, sizeof text, "%s", v ? v : ""); free(v); }
        else if (item->type == T_ARRAY) {
            variant_t *array = item->items;
            for (uint32_t j = 0; j < item->value.count; j++)
                snprintf(text + strlen(text), sizeof text - strlen(text), j ? ",%llu" : "%llu", (unsigned long long)array[j].value);
        } else { item->hr = E_INVALIDARG; free(key); continue; }
        set_setting(key, 1, item->type, text);
        item->hr = S_OK;
        free(key);
    }
    save_store();
    return S_OK;
}
HRESULT DPFPSetPolicySettingsEx(uint32_t count, server_info_t *items) { LOCKED(set_settings(count, items)); }

/* ---- exports: authentication operations ---- */

static HRESULT create_authentication(const WCHAR *userName, int nameType, uint32_t *handle)
{
    user_t *u = find_user_w(userName, nameType);
    if (!u) return E_NO_SUCH_USER;
    operations = realloc(operations, sizeof(operation_t) * (operation_count + 1));
    operations[operation_count] = (operation_t){ next_handle++, strdup(u->name), 0 };
    *handle = operations[operation_count++].handle;
    return S_OK;
}
HRESULT DPFPCreateAuthentication(const WCHAR *userName, int nameType, uint32_t *handle) { LOCKED(create_authentication(userName, nameType, handle)); }

static HRESULT destroy_authentication(uint32_t handle)
{
    operation_t *o = find_operation(handle);
    if (!o) return E_INVALIDARG;
    free(o->user);
    *o = operations[--operation_count];
    return S_OK;
}
HRESULT DPFPDestroyAuthentication(uint32_t handle) { LOCKED(destroy_authentication(handle)); }

/* DP_AUTHENTICATION_INFO_1: user name, name type, verified credentials, authenticated; the name follows the struct. */
static HRESULT get_authentication_info(uint32_t handle, int level, void **info)
{
    operation_t *o = find_operation(handle);
    if (!o || level != 1) return E_INVALIDARG;
    uint8_t *p = calloc(1, 56 + wbytes(o->user));
    *(WCHAR **)p = u2w_at(o->user, (WCHAR *)(p + 56));
    *(int32_t *)(p + 8) = N_DOMAIN_SAM;
    memcpy(p + 16, &o->verified, 8);
    *(int32_t *)(p + 24) = o->verified != 0;
    *info = p;
    return S_OK;
}
HRESULT DPFPGetAuthenticationInfo(uint32_t handle, int level, void **info) { LOCKED(get_authentication_info(handle, level, info)); }

/*
 * The agent's channel to the service, not exports of the real DLL: the agent (the RenvaRa
 * stand-in) hears each credential verified for an operation, and records one that its own
 * prompt verified.
 */
HRESULT DPFPAgentAdvise(void (*callback)(uint32_t handle)) { agent_verified = callback; return S_OK; }

static HRESULT agent_verify(uint32_t handle, uint64_t credential)
{
    operation_t *o = find_operation(handle);
    if (!o) return E_INVALIDARG;
    o->verified |= credential;
    return S_OK;
}
static HRESULT record(uint32_t handle, uint64_t credential) { LOCKED(agent_verify(handle, credential)); }
HRESULT DPFPAgentVerify(uint32_t handle, uint64_t credential) { return verified(record(handle, credential), handle); }
