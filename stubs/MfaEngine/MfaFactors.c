/* Stand-in for the factor part of the agent's engine library (the DLL found through
   HKLM\SOFTWARE\Intel\Intel Authenticate\Engine : ImagePath): enrollment of a user's factors, as
   the PTD PIN and face plug-ins call it. It is built into one library with the engine's policy part
   (MfaEngine.c beside it, which keeps the library loaded, so enrollments outlive the
   handles as the engine's service keeps them). There is no protected display or camera behind it:
   enrolling records the factor for the user, unenrolling removes it. */
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MFA_OK 0
#define MFA_FALSE 1
#define MFA_INVALID_PARAMETER ((int)0xA0000035)
#define MFA_ALREADY_ENROLLED ((int)0xA0000037)
#define MFA_NOT_ENROLLED ((int)0xA0000041)

typedef struct { char *factor, *user; } enrollment;

static enrollment *enrollments;
static int enrollment_count;

static int find(const char *factor, const char *user)
{
    for (int i = 0; i < enrollment_count; i++)
        if (!strcmp(enrollments[i].factor, factor) && !strcasecmp(enrollments[i].user, user))
            return i;
    return -1;
}

int EnrollFactor(void *hmfa, const char *factor, const char *user, unsigned reserved, const void *data, int size, const void *uiContext)
{
    (void)reserved; (void)data; (void)size; (void)uiContext;
    if (hmfa == NULL || factor == NULL || user == NULL || !*factor || !*user)
        return MFA_INVALID_PARAMETER;
    if (find(factor, user) >= 0)
        return MFA_ALREADY_ENROLLED;
    enrollments = realloc(enrollments, sizeof(enrollment) * (enrollment_count + 1));
    enrollments[enrollment_count++] = (enrollment){ strdup(factor), strdup(user) };
    return MFA_OK;
}

int CheckFactorEnrollment(void *hmfa, const char *factor, const char *user, const void *data, int size)
{
    (void)data; (void)size;
    if (hmfa == NULL || factor == NULL || user == NULL)
        return MFA_INVALID_PARAMETER;
    return find(factor, user) >= 0 ? MFA_OK : MFA_FALSE;
}

int AuthenticatedUnenrollFactor(void *hmfa, const char *factor, const char *user, const void *uiContext)
{
    (void)uiContext;
    if (hmfa == NULL || factor == NULL || user == NULL)
        return MFA_INVALID_PARAMETER;
    int i = find(factor, user);
    if (i < 0)
        return MFA_NOT_ENROLLED;
    free(enrollments[i].factor);
    free(enrollments[i].user);
    enrollments[i] = enrollments[--enrollment_count];
    return MFA_OK;
}
