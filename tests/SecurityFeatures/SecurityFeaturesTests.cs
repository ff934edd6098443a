using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.SecurityFeatures;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.SecurityFeatures
{
    /// <summary>
    /// The security-features page and its elevated settings on IntelApiCore; the service's authentication domains
    /// are those of the DPFPApi stand-in (OS, FVE, BIOS). The review tiles need WPF.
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
        public async Task TheSettingsPageSwitchesTheDomainsAndOneStepLogonThroughTheElevatedSettings()
        {
            Start("BIOS 0 0");
            var page = Page();
            Assert.True(page.WindowsLogonIsChecked && page.OneStepLogonIsChecked && page.OneStepLogonIsEditable && page.CanSave);
            Assert.False(page.PreBootIsChecked);

            page.WindowsLogonIsChecked = false;
            page.PreBootIsChecked = true;
            page.OneStepLogonIsChecked = false;
            await page.Save();

            Assert.Single(windows.Shown.OfType<PopupMessageViewModel>());
            Assert.False(IsEnabled(AuthenticationDomains.Windows));
            Assert.True(IsEnabled(AuthenticationDomains.PreBoot));
            var again = Page();
            Assert.False(again.WindowsLogonIsChecked);
            Assert.True(again.PreBootIsChecked);
            Assert.False(again.OneStepLogonIsChecked);
        }

        [Fact]
        public async Task TheSetupWizardStartsWithWindowsLogonOnAndNextSavesBeforeMovingOn()
        {
            Start("OS 0 0");
            var page = Page(wizard: true);
            Assert.True(page.WindowsLogonIsChecked);
            Assert.False(IsEnabled(AuthenticationDomains.Windows));

            await page.Next();
            Assert.True(IsEnabled(AuthenticationDomains.Windows));
            Assert.Equal(new[] { "E0FAF2AE-1F8F-4866-B98A-417D2BB41331" }, host.Navigated);
        }

        [Fact]
        public void TheOptionsAreReadOnlyOnlyWhenNeitherDomainNorOneStepLogonMayChange()
        {
            Start("OS 1 1", "BIOS 0 1");
            Assert.False(SecurityFeaturesOptions.IsReadOnly());
            DPEnvironment.DPApiCore.Dispose();
            SetGroupPolicy(store, "AllowOSL", 4, "1");
            Start("OS 1 1", "BIOS 0 1");
            Assert.True(SecurityFeaturesOptions.IsReadOnly());
            DPEnvironment.DPApiCore.Dispose();
            Start("OS 1 0");
            Assert.False(SecurityFeaturesOptions.IsReadOnly());
        }

        private readonly Host host = new Host();
        private readonly RecordingWindowManager windows = new RecordingWindowManager();

        private SettingsViewModel Page(bool wizard = false)
        {
            var page = new SettingsViewModel(host, windows, host, ModuleContext.Moniker<ISecurityFeaturesElevatedSettings, SecurityFeaturesElevatedSettings>(), DPEnvironment.DPApiCore);
            if (wizard) page.ConfigureForSecuritySetup(); else page.ConfigureForConsole();
            Assert.True(((INavigationExtension)page).NavigateToAsync(new NavigationArgs()).Result);
            ((IActivate)page).Activate();
            return page;
        }

        private class Host : INavigationManager, IBusyManager
        {
            public List<string> Navigated { get; } = new List<string>();
            public Task<bool> NavigateToAsync(NavigationArgs navigationArgs) { Navigated.Add(navigationArgs.ExtensionId); return Task.FromResult(true); }
            public void Block() { }
            public void Unblock() { }
        }
    }
}
