using System;
using System.Collections.Generic;
using System.IO;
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
            Registry.LocalMachine.DeleteSubKeyTree(SettingsPath, false);
            Registry.CurrentUser.DeleteSubKeyTree(SettingsPath, false);
        }

        private static void SetUserEnrollmentComplete(bool complete)
        {
            Registry.CurrentUser.CreateSubKey(SettingsPath).SetValue("UserEnrollmentComplete", complete ? 1 : 0);
        }

        private static ConsoleStartup Build(params string[] args)
        {
            var startup = new ConsoleStartup(ConsoleStartup.IsUserEnrollmentMode(args), null);
            startup.BuildContainer();
            return startup;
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

            // Enrollment not yet complete: the setup wizard, opening on its welcome step.
            SetUserEnrollmentComplete(false);
            using (var setup = Build("console.exe").Container)
            {
                var shell = setup.Resolve<ShellViewModel>();
                ((IActivate)shell).Activate();
                var wizard = Assert.IsType<SecuritySetupViewModel>(shell.ActiveItem);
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
            using (var user = DPEnvironment.UserOperationFactory.Create(UserName.GetCurrent()))
            {
                DPEnvironment.DPApiCore.DeleteCredential(user, CredentialTypes.Password);
            }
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
    }
}
