using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Autofac;
using Caliburn.Micro;
using Microsoft.Win32;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Console;
using NorteNor.OBVIZA.Console.SecuritySetup;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Console
{
    /// <summary>
    /// The console's start without its window: the mode, the container that Configure builds for
    /// it, the second launch's hand-off. The current user exists in the DPFPApi stand-in's store.
    /// </summary>
    [Collection("DPApiCore")]
    public class ConsoleStartTests : IDisposable
    {
        private const string SettingsPath = @"SOFTWARE\NorteNor\Applications\OTAppSettings";
        private const string HomeId = "E8DB6B0A-D1E1-451E-9C49-743417F98E18";
        private const string MyPoliciesId = "40122CE7-9E34-4387-991E-B227DED693C5";

        public ConsoleStartTests()
        {
            Fresh();
            new DPApiCore().Dispose();
            using (var core = new IntelApiCore())
            {
                core.CreateUser(UserName.GetCurrent(), Secure(InteropCore.InteropStore.Password)).Dispose();
            }
            Registry.LocalMachine.CreateSubKey(SettingsPath).SetValue("MachineConfigured", 1);
        }

        public void Dispose()
        {
            DPEnvironment.DPApiCore?.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
            Registry.LocalMachine.OpenSubKey(SettingsPath, true)?.DeleteValue("MachineConfigured", false);
            Registry.CurrentUser.OpenSubKey(SettingsPath, true)?.DeleteValue("UserEnrollmentComplete", false);
        }

        private static void SetUserEnrollmentComplete(bool complete)
        {
            Registry.CurrentUser.CreateSubKey(SettingsPath).SetValue("UserEnrollmentComplete", complete ? 1 : 0);
        }

        private static ConsoleStartup Build(params string[] args)
        {
            return InstalledConsole.Start(new NoWindows(), args);
        }

        private class NoWindows : IWindowManager
        {
            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null) => null;

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }

            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) { }
        }

        private static object Page(IContainer container, string id)
        {
            return container.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>().Last(p => p.Metadata.Id == id).Value;
        }

        [Fact]
        public void ModeComesFromTheArgumentsAndTheSetupSettings()
        {
            Assert.True(ConsoleStartup.IsUserEnrollmentMode(new[] { "console.exe", "-MODE:userenrollment" }));
            Assert.False(ConsoleStartup.IsUserEnrollmentMode(new[] { "console.exe", "-extension:" + HomeId }));

            // Enrollment not yet complete: the setup wizard, from its welcome step to the review.
            // (Not shown: the welcome step would try the account's empty password at once.)
            SetUserEnrollmentComplete(false);
            using (var setup = Build("console.exe").Container)
            {
                var wizard = Assert.IsType<SecuritySetupViewModel>(Page(setup, "F06BF41A-882D-42B5-9C30-8948F62555F3"));
                Assert.IsType<WelcomeViewModel>(wizard.ActiveItem);
                Assert.IsType<ReviewViewModel>(wizard.Items.Last());
            }

            // Complete: the console with its side menu, on the home page.
            SetUserEnrollmentComplete(true);
            using (var console = Build("console.exe").Container)
            {
                var shell = console.Resolve<ShellViewModel>();
                ((IActivate)shell).Activate();
                var content = Assert.IsType<ContentViewModel>(shell.ActiveItem);
                Assert.True(content.IsMenuSupported);
                Assert.IsType<HomeViewModel>(content.ActiveItem);
                Assert.Equal(HomeId, console.Resolve<NavigationManager>().CurrentExtensionId);
            }

            // -mode:UserReset: the enrollment window, content without menu and without home page.
            using (var enrollment = Build("console.exe", "-mode:UserReset").Container)
            {
                var content = Assert.IsType<ContentViewModel>(Page(enrollment, "F06BF41A-882D-42B5-9C30-8948F62555F3"));
                Assert.False(content.IsMenuSupported);
                Assert.DoesNotContain(enrollment.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>(), p => p.Metadata.Id == HomeId);
            }

            // An account the store does not know: setup, whatever the settings say.
            DPEnvironment.DPApiCore.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
            Fresh();
            using (var unknownUser = Build("console.exe").Container)
            {
                Assert.IsType<SecuritySetupViewModel>(Page(unknownUser, "F06BF41A-882D-42B5-9C30-8948F62555F3"));
            }
        }

        [Fact]
        public void SecondLaunchHandsItsArgumentsToTheFirstInstance()
        {
            using (var map = MemoryMappedFile.CreateNew("7E0A5780-00D1-4AAC-AD24-D5AF0D2B5AE5", 10000))
            {
                var args = new[] { "-extension:" + HomeId, "a value with spaces", "" };
                Program.WriteArguments(args);
                Assert.Equal(args, Program.ReadArguments(map));

                Program.WriteArguments(new string[0]);
                Assert.Empty(Program.ReadArguments(map));
            }

            // With no first instance left, the second launch writes nothing and does not fail.
            Program.WriteArguments(new[] { "-extension:" + HomeId });
        }
    

        [Fact]
        public void ContainerOfEachModeResolvesTheShellAndThePlugInsExtensions()
        {
            using (new InstalledConsole())
            {
                // (Setup mode is left out here: 044's review tile, registered for it, holds a WPF Geometry, which does not load on Mono.)
                SetUserEnrollmentComplete(true);
                foreach (var mode in new[] { "console", "-mode:UserEnrollment" })
                {
                    using (var container = Build("console.exe", mode).Container)
                    {
                        // The sign-in pages and tiles are resolved by the authentication shell, in its own scope.
                        var extensions = container.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>()
                            .Where(p => p.Metadata.ParentId != "31183B31-37D0-4AFA-B581-FDAC3E3A239D" && p.Metadata.ParentId != "5DCAE828-9F33-4B7B-9E49-E26FC79961FB")
                            .ToDictionary(p => p.Metadata.Id, p => p.Value);
                        Assert.Same(container.Resolve<ShellViewModel>(), extensions["Root"]);
                        var modules = extensions.Values.Select(p => p.GetType().Assembly.GetName().Name).ToArray();
                        if (mode == "console")
                        {
                            Assert.Contains("NorteNor.OBVIZA.SecurityFeatures", modules);
                            Assert.Equal("NorteNor.OBVIZA.Management.MyPoliciesViewModel", extensions[MyPoliciesId].GetType().FullName);
                        }
                        else
                        {
                            // The management module's policies are the enrollment window's start page.
                            Assert.Equal("NorteNor.OBVIZA.Management.MyPoliciesViewModel", extensions[HomeId].GetType().FullName);
                        }
                    }
                }
            }
        }

        [Fact]
        public void ExtensionArgumentOpensThatPage()
        {
            using (new InstalledConsole())
            {
                SetUserEnrollmentComplete(true);
                var startup = Build("console.exe");
                using (var container = startup.Container)
                {
                    var shell = container.Resolve<ShellViewModel>();
                    ((IActivate)shell).Activate();
                    var content = (ContentViewModel)shell.ActiveItem;
                    var myPolicies = Page(container, MyPoliciesId);

                    // The prefix is case-sensitive; only the first -extension: counts.
                    startup.NavigateToCmdArgsPage(new[] { "console.exe", "-Extension:" + MyPoliciesId });
                    Assert.IsType<HomeViewModel>(content.ActiveItem);
                    startup.NavigateToCmdArgsPage(new[] { "console.exe", "-extension:" + MyPoliciesId, "-extension:" + HomeId });
                    System.Threading.SpinWait.SpinUntil(() => content.ActiveItem == myPolicies, 5000);
                    Assert.Same(myPolicies, content.ActiveItem);
                    Assert.True(((IActivate)myPolicies).IsActive);
                    Assert.Equal(MyPoliciesId, container.Resolve<NavigationManager>().CurrentExtensionId);
                }
            }
        }
    }
}
