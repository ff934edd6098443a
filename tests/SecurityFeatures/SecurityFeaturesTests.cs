using System;
using System.IO;
using System.Linq;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA.SecurityFeatures;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.SecurityFeatures
{
    /// <summary>
    /// The security-features elevated settings on IntelApiCore; the service's authentication domains
    /// are those of the DPFPApi stand-in (OS, FVE, BIOS). The page and review tiles need WPF.
    /// </summary>
    [Collection("DPApiCore")]
    public class SecurityFeaturesTests : IDisposable
    {
        private readonly string store = Fresh();

        /// <summary>A machine whose domains are given as "name active read-only".</summary>
        private void Start(params string[] domains)
        {
            new DPApiCore().Dispose();
            File.AppendAllText(store, string.Concat(domains.Select(p => "D\t" + p.Replace(' ', '\t') + "\n")));
            DPEnvironment.DPApiCore = new IntelApiCore();
        }

        public void Dispose()
        {
            DPEnvironment.DPApiCore?.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        [Fact]
        public void WindowsAndPreBootLogonAreSwitchedAndReadBack()
        {
            Start("BIOS 0 0");

            new SecurityFeaturesElevatedSettings().Save(false, true, true);
            Assert.False(IsEnabled(AuthenticationDomains.Windows));
            Assert.True(IsEnabled(AuthenticationDomains.PreBoot));

            new SecurityFeaturesElevatedSettings().Save(true, false, true);
            Assert.True(IsEnabled(AuthenticationDomains.Windows));
            Assert.False(IsEnabled(AuthenticationDomains.PreBoot));
        }

        /// <summary>As the settings page and the review tiles read a domain.</summary>
        private static bool IsEnabled(AuthenticationDomains domain)
        {
            return DPEnvironment.DPApiCore.GetAuthenticationDomains().Single(p => p.AuthenticationDomain == domain).IsEnabled;
        }

        [Fact]
        public void OnlyTheWindowsAndPreBootDomainsFollowTheSwitches()
        {
            Start("FVE 1 0", "BIOS 1 0");
            new SecurityFeaturesElevatedSettings().Save(false, false, false);
            Assert.Equal(new[] { false, true, false }, DPEnvironment.DPApiCore.GetAuthenticationDomains().OrderBy(p => p.AuthenticationDomain).Select(p => p.IsEnabled));
        }

        [Fact]
        public void TheOptionsAreReadOnlyOnlyWhenNeitherDomainMayChange()
        {
            Start("OS 1 0", "BIOS 0 1");
            Assert.False(SecurityFeaturesOptions.IsReadOnly());
            DPEnvironment.DPApiCore.Dispose();
            Start("OS 1 1", "BIOS 0 1");
            Assert.True(SecurityFeaturesOptions.IsReadOnly());
        }
    }
}
