/* Stand-in for the user32.dll function the engine plug-ins call to parent the engine's dialogs:
   there is no desktop here, so there is no foreground window. */
#include <stddef.h>

void *GetForegroundWindow(void)
{
    return NULL;
}
