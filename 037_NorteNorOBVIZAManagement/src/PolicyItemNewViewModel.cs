/*
 * Screen view model that only sets its title from a resource string; the internal constructor
 * keeps creation inside this assembly.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Management.Properties;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.Management
{
    
    public class PolicyItemNewViewModel : Screen
    {
        internal PolicyItemNewViewModel()
        {
            DisplayName = Resources.Button_AddCredential;
        }
    }
}
