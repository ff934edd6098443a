/*
 * Saves the security feature choices in an object exposed to COM and built on
 * ElevationMonikerBase; the settings screen reaches it through an elevation moniker. Save makes
 * sure the shared API core exists, then fetches the domain list. It sets the enabled flag of the
 * Windows and pre-boot domains and writes the list back. After that it handles the one-step logon
 * policy.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    [ComVisible(true)]
    [Guid("40D8AB8E-40C2-4FCC-A43B-23291137D322")]
    public class SecurityFeaturesElevatedSettings : ElevationMonikerBase, ISecurityFeaturesElevatedSettings
    {
        public void Save(bool windowLogon, bool bios, bool oneStepLogon)
        {
            // Creates the shared API core when nothing in this process has set it yet.
            if(DPEnvironment.DPApiCore == null)
                DPEnvironment.DPApiCore = new DPApiCore();

            IReadOnlyList<IAuthenticationDomainInfo> domains = DPEnvironment.DPApiCore.GetAuthenticationDomains();
            foreach(var domain in domains)
            {
                switch(domain.AuthenticationDomain)
                {
                case AuthenticationDomains.Windows:
                    domain.IsEnabled = windowLogon;
                    break;
                case AuthenticationDomains.PreBoot:
                    domain.IsEnabled = bios;
                    break;
                }
            }
            // The whole list is written back, including any domain the switch left untouched.
            DPEnvironment.DPApiCore.SetAuthenticationDomains(domains);

            OneStepLogonPolicy policy = new OneStepLogonPolicy();
            policy.Initialize();
            if(policy.EditRights.HasFlag(PolicyEditRights.ForceReadonly))
                policy.Write(oneStepLogon);
        }
    }
}
