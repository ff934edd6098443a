using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each switch through Program's own method; the window and the switch parsing through the
    /// program's start under Xvfb. Folder paths need MONO_IOMAP=all, as the program does.
    /// </summary>
    [Collection("Xvfb")]
    public class CalviRioTests
    {
        private const string ProductKey = @"SOFTWARE\IXVEVO\IXVEVO ProtectTools Security Manager";
        private const string MapsKey = ProductKey + @"\KeyboardLayouts";
        private static readonly Type Program = typeof(global::CalviRio.CalviRio).Assembly.GetType("CalviRio.Program");

        private static void Run(string method)
        {
            Program.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        private static int Start(string arguments, int seconds)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalviRio.exe");
            var start = new ProcessStartInfo("timeout", seconds + " xvfb-run -a mono \"" + exe + "\" " + arguments) { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// A product folder under a new ProgramFiles for the duration of one test.
        /// </summary>
        private static void InProductFolder(Action<string> test)
        {
            string programFiles = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string folder = Path.Combine(programFiles, "IXVEVO", "2009 Password Filter for IXVEVO ProtectTools");
            Directory.CreateDirectory(folder);
            string saved = Environment.GetEnvironmentVariable("ProgramFiles");
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            try
            {
                test(folder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramFiles", saved);
            }
        }

        [Fact]
        public void ShowUIKeepsItsWindowOpen()
        {
            Assert.Equal(124, Start("/ShowUI", 8));
        }

        [Fact]
        public void UnknownOrMiscasedSwitchDoesNothing()
        {
            Assert.Equal(0, Start("/showui", 60));
        }

        [Fact]
        public void InstallKeyboardMapsWritesThePolicyLayoutsMap()
        {
            Run("TryInstallKeyboardMaps");

            using (RegistryKey us = Registry.LocalMachine.OpenSubKey(MapsKey + @"\00000409"))
            {
                Assert.Equal("US", us.GetValue("Text"));
                Assert.Equal((int)'a', us.GetValue("1E_0"));
                Assert.Equal((int)'A', us.GetValue("1E_1"));
            }
        }

        [Fact]
        public void InstallKeyboardMapsTakesTheAdministratorsLayouts()
        {
            using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(ProductKey + @"\PTPolicy"))
            {
                policy.SetValue("LoadTheseKeyboardLayouts", "00000409,00000407");
                policy.Flush();
                try
                {
                    Assert.Equal(0, Start("/InstallKeyboardMaps", 60));
                }
                finally
                {
                    policy.DeleteValue("LoadTheseKeyboardLayouts");
                }
            }

            using (RegistryKey de = Registry.LocalMachine.OpenSubKey(MapsKey + @"\00000407"))
                Assert.NotNull(de);
        }

        [Fact]
        public void KeyboardLayoutsPolicyOverrideIsWrittenAtTheDefaultLocation()
        {
            using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(ProductKey + @"\PTPolicy"))
            {
                policy.DeleteValue("LoadTheseKeyboardLayouts", false);
                try
                {
                    string error;
                    var global = AlleLio.PTPolicy.CPTPolicy.enPolicyType.Global;
                    Assert.Equal(0, AlleLio.PTPolicy.CPTPolicy.GetPolicy(global).Set(global, "LoadTheseKeyboardLayouts", "00000409", "string", out error, AlleLio.PTPolicy.enPtPolicyRegistry.eUseDefault));

                    Assert.Equal("00000409", policy.GetValue("LoadTheseKeyboardLayouts"));
                }
                finally
                {
                    policy.DeleteValue("LoadTheseKeyboardLayouts", false);
                }
            }
        }

        [Fact]
        public void RemoveKeyboardMapsDeletesThem()
        {
            Run("TryInstallKeyboardMaps");
            Run("TryRemoveKeyboardMaps");

            Assert.Null(Registry.LocalMachine.OpenSubKey(MapsKey));
        }

        [Fact]
        public void RemoveLegacyFoldersDeletesOnlyLanguageFolders()
        {
            InProductFolder(folder =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "de", "sub"));
                Directory.CreateDirectory(Path.Combine(folder, "keep"));

                Run("TryRemovePtStrings");

                Assert.False(Directory.Exists(Path.Combine(folder, "de")));
                Assert.True(Directory.Exists(Path.Combine(folder, "keep")));
            });
        }

        [Fact]
        public void CopyFw40FilesCopiesNothingWhileTheServiceCannotBeStopped()
        {
            InProductFolder(folder =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "4.0"));
                File.WriteAllText(Path.Combine(folder, "4.0", "filter.dll"), "4.0");

                Run("TryCopyFiles40");

                Assert.False(File.Exists(Path.Combine(folder, "filter.dll")));
            });
        }

        [Fact]
        public void ServiceSwitchesEndQuietlyWithoutAServiceManager()
        {
            Run("TryStopPtService");
            Run("TryRemovePtService");
        }

        [Fact]
        public void CleanupRegistryStopsAtTheRegistrysPrivateHandle()
        {
            Registry.LocalMachine.CreateSubKey(ProductKey).Close();

            var e = Assert.Throws<TargetInvocationException>(() => Run("TryCleanupRegistry"));
            Assert.IsType<NullReferenceException>(e.InnerException);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(ProductKey));
        }
    }
}
