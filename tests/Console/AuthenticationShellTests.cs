using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Microsoft.Win32;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.Interop.Pin;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Authentication;
using NorteNor.OBVIZA.Console;
using NorteNor.OBVIZA.Password;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Console
{
    /// <summary>
    /// The authentication dialog as the console shows it: the console's container with the shipped
    /// plug-ins registered, the current user in the DPFPApi stand-in's store with the given logon and
    /// session policy, and a user who acts on the dialog's panes.
    /// </summary>
    [Collection("DPApiCore")]
    public class AuthenticationShellTests : IClassFixture<InstalledConsole>, IDisposable
    {
        private const string SettingsPath = @"SOFTWARE\NorteNor\Applications\OTAppSettings";
        private const string PinPageId = "80D9D31D-8AA7-4D15-950B-102F4C5863A1";

        private readonly string store = Fresh();
        private readonly Dialog dialog = new Dialog();
        private ConsoleStartup console;

        public AuthenticationShellTests()
        {
            // The shell closes a second after the sign-in, on the thread pool here.
            SynchronizationContext.SetSynchronizationContext(null);
            Registry.LocalMachine.CreateSubKey(SettingsPath).SetValue("MachineConfigured", 1);
            Registry.CurrentUser.CreateSubKey(SettingsPath).SetValue("UserEnrollmentComplete", 1);
        }

        public void Dispose()
        {
            console?.Container.Resolve<IApplicationContext>().UserOperation.Dispose();
            console?.Dispose();
            DPEnvironment.DPApiCore?.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
            SynoVex.EnrollmentCredentialTypes = CredentialTypes.All;
            Registry.LocalMachine.OpenSubKey(SettingsPath, true)?.DeleteValue("MachineConfigured", false);
            Registry.CurrentUser.OpenSubKey(SettingsPath, true)?.DeleteValue("UserEnrollmentComplete", false);
        }

        /// <summary>The console started for the current user, whose logon and session policy is given; a PIN is enrolled first.</summary>
        private IContainer Start(string policy, string pin = null)
        {
            SetGroupPolicy(store, "LogonPolicyUser", 11, policy);
            SetGroupPolicy(store, "RuntimePolicyUser", 11, policy);
            new DPApiCore().Dispose();
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            using (var user = DPEnvironment.DPApiCore.CreateUser(UserName.GetCurrent(), Secure(Password)))
            {
                if (pin != null)
                {
                    DPEnvironment.DPApiCore.RegisterPolicyPin();
                    var provider = new PinTokenProvider();
                    provider.Initialize();
                    provider.Enroll(user, Secure(pin));
                }
            }
            console = InstalledConsole.Start(dialog, "console.exe");
            return console.Container;
        }

        /// <summary>The guard of the policy pages, as the management module configures it (session policy).</summary>
        private static bool PassGuard(IContainer container)
        {
            var guard = new CurrentUserAuthenticationGuard(container.Resolve<IApplicationContext>(), container.Resolve<IAuthenticationManager>());
            guard.Configure(true);
            return guard.NavigateToAsync(new NavigationArgs()).Result;
        }

        private static T Pane<T>(AuthenticationShellViewModel shell, CredentialTypes credentialType)
        {
            return Assert.IsType<T>(shell.Items.Single(p => p.CredentialType == credentialType).Page);
        }

        [Fact]
        public void PasswordPaneSignsAPasswordOnlyUserInAndKeepsAWrongOrEmptyPasswordWithItsError()
        {
            var container = Start("1");
            dialog.User = async shell =>
            {
                var pane = Pane<PasswordAuthenticationViewModel>(shell, CredentialTypes.Password);
                foreach (var wrong in new[] { "", "Wrong1234" })
                {
                    pane.Password = Secure(wrong);
                    pane.Enter();
                    await Wait.Until(() => pane.HasErrors);
                    Assert.NotEmpty(pane.GetErrors(nameof(pane.Password)).Cast<object>());
                }
                Assert.False(shell.IsAuthenticated);
                return false;
            };
            Assert.False(PassGuard(container));

            dialog.User = shell =>
            {
                var pane = Pane<PasswordAuthenticationViewModel>(shell, CredentialTypes.Password);
                pane.Password = Secure(Password);
                pane.Enter();
                return Task.FromResult(true);
            };
            Assert.True(PassGuard(container));
        }

        [Fact]
        public void ShellClosesOnceTheUsersPinVerifiesAndStaysOpenOnAWrongOne()
        {
            var container = Start("1,128", "2468");
            foreach (var pin in new[] { "1357", "2468" })
            {
                dialog.User = async shell =>
                {
                    var pane = Pane<NorteNor.OBVIZA.Pin.AuthenticationViewModel>(shell, CredentialTypes.Pin);
                    pane.Pin = Secure(pin);
                    await pane.Enter();
                    return !pane.HasErrors;
                };
                Assert.Equal(pin == "2468", PassGuard(container));
            }
        }

        [Fact]
        public void PinEnrolmentAsksForTheSessionCredentialsThatDoNotNeedThePin()
        {
            var container = Start("1,128");
            dialog.User = shell =>
            {
                Assert.Equal(new[] { CredentialTypes.Password }, shell.Items.Select(p => p.CredentialType).ToArray());
                var pane = Pane<PasswordAuthenticationViewModel>(shell, CredentialTypes.Password);
                pane.Password = Secure(Password);
                pane.Enter();
                return Task.FromResult(true);
            };
            var page = container.ResolveNamed<INavigationExtension>(PinPageId);
            Assert.True(page.NavigateToAsync(new NavigationArgs { ExtensionId = PinPageId }).Result);
        }

        [Fact]
        public void PinPageStaysOnceThePinIsEnrolled()
        {
            Assert.True(Start("1,128", "2468").IsRegisteredWithName<INavigationExtension>(PinPageId));
        }

        /// <summary>
        /// Opens the dialog (activates its model) and lets the user act, who expects the sign-in to
        /// pass or not. It answers as the window does: OK once the shell inside has closed itself,
        /// else closed by the user.
        /// </summary>
        private class Dialog : IWindowManager
        {
            public Func<AuthenticationShellViewModel, Task<bool>> User;

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                var window = (AuthenticationWindowViewModel)rootModel;
                ((IActivate)window).Activate();
                if (User((AuthenticationShellViewModel)window.ActiveItem).Result && SpinWait.SpinUntil(() => window.ActiveItem == null, 15000))
                    return true;
                ((IDeactivate)window).Deactivate(true);
                return null;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }

            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) { }
        }
    }
}
