/*
 * Binds a boolean policy to the names OneStepLogon and AllowOSL, so the settings code can read and
 * write it in one place.
 */
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    internal class OneStepLogonPolicy : SimplePolicy<bool>
    {
        public OneStepLogonPolicy()
            : base("OneStepLogon", "AllowOSL", true) { }
    }
}
