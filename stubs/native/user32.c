/* Stand-in for the user32.dll function the engine plug-ins (008, 012) call to parent the engine's
   dialogs; Mono loads libuser32.so in place of user32.dll. There is no desktop here, so there is
   no foreground window. */
#include <stddef.h>

void *GetForegroundWindow(void)
{
    return NULL;
}
