/*
 * Adds a VPN policy lookup to user operations by passing the operation's user name to the shared
 * API core; the cast fails unless that core is an IntelApiCore.
 */
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.Interop
{
    public static class IIntelUserOperationExtensions
    {
        public static CredentialTypes[] GetUserVpnPolicy(this IIntelUserOperation userOperation)
        {
            return ((IntelApiCore)DPEnvironment.DPApiCore).GetUserVpnPolicy(userOperation.UserName);
        }
    }
}
