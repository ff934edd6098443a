/*
 * Reports whether the security features are locked, using the domain list from the shared API
 * core. A domain missing from the list counts as editable. The result is therefore true only when
 * both the Windows and pre-boot domains exist and are read-only, and the one-step logon policy's
 * edit rights lack ForceReadonly.
 */
using System.Linq;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    public static class SecurityFeaturesOptions
    {
        public static bool IsReadOnly()
        {
            var domains = DPEnvironment.DPApiCore.GetAuthenticationDomains();
            var windowsDomain = domains.FirstOrDefault(p => p.AuthenticationDomain == AuthenticationDomains.Windows);
            // Each of these flags is true when the domain is missing or is not read-only.
            var isWindowsDomainEditable = windowsDomain == null || !windowsDomain.IsReadOnly;
            var preBootDomain = domains.FirstOrDefault(p => p.AuthenticationDomain == AuthenticationDomains.PreBoot);
            var isPreBootDomainEditable = preBootDomain == null || !preBootDomain.IsReadOnly;
            var isOneStepLogonPolicyForcedReadonly = false;
            // The policy is consulted only when a pre-boot domain exists; otherwise its flag stays
            // false.
            if(preBootDomain != null)
            {
                var policy = new OneStepLogonPolicy();
                policy.Initialize();
                isOneStepLogonPolicyForcedReadonly = policy.EditRights.HasFlag(PolicyEditRights.ForceReadonly);
            }
            return !isOneStepLogonPolicyForcedReadonly && !isWindowsDomainEditable && !isPreBootDomainEditable;
        }
    }
}
