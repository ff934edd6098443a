using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Autofac;
using Caliburn.Micro;
using Microsoft.Win32;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Console;

namespace Security.Tests.Console
{
    /// <summary>
    /// Installs the plug-ins that the program ships, as README tells: each configuration file with
    /// its module's assembly (signed by a publisher that the machine trusts), registered under the
    /// key its name gives: "X.plugin.json" Console, "X.plugin.KEY.json" KEY. Disposing removes the
    /// registration and the trust; the signed copies stay loaded for the run, so their folder stays too.
    /// </summary>
    public sealed class InstalledConsole : IDisposable
    {
        private readonly List<Tuple<string, string>> pluginValues = new List<Tuple<string, string>>();
        private X509Certificate2 publisher;

        public InstalledConsole()
        {
            var pluginFolder = Path.Combine(Path.GetDirectoryName(typeof(InstalledConsole).Assembly.Location), "SignedPlugins", Guid.NewGuid().ToString());
            Directory.CreateDirectory(pluginFolder);
            var key = new RSACryptoServiceProvider(2048);
            var certificate = TestCertificate.SelfSigned("Console Plug-in Test", key);
            TestCertificate.TrustedPublishers(store => store.Add(publisher = new X509Certificate2(certificate)));

            var program = Path.GetDirectoryName(typeof(ConsoleStartup).Assembly.Location);
            // The plug-ins' native stand-ins and .dll.config maps go beside them, as the program ships them.
            foreach (var library in Directory.GetFiles(program, "lib*.so"))
                File.Copy(library, Path.Combine(pluginFolder, Path.GetFileName(library)));
            foreach (var file in Directory.GetFiles(program, "*.plugin*.json"))
            {
                var name = Path.GetFileName(file).Split(new[] { ".plugin" }, StringSplitOptions.None);
                var pluginsKey = (string)typeof(PluginIds).GetProperty(name[1] == ".json" ? "Console" : name[1].Split('.')[1]).GetValue(null);
                var configuration = Path.Combine(pluginFolder, Path.GetFileName(file));
                File.Copy(file, configuration);
                var assembly = Path.Combine(pluginFolder, Regex.Match(File.ReadAllText(file), "\"defaultAssembly\": \"([^\"]+)\"").Groups[1].Value + ".dll");
                if (!File.Exists(assembly))
                {
                    File.Copy(Path.Combine(program, Path.GetFileName(assembly)), assembly);
                    if (File.Exists(Path.Combine(program, Path.GetFileName(assembly) + ".config")))
                        File.Copy(Path.Combine(program, Path.GetFileName(assembly) + ".config"), assembly + ".config");
                    TestCertificate.SignAuthenticode(assembly, key, certificate);
                }
                PluginRegistrar.AddConfigurationFile(pluginsKey, name[0], configuration);
                pluginValues.Add(Tuple.Create(pluginsKey, name[0]));
            }
        }

        public void Dispose()
        {
            foreach (var value in pluginValues)
            {
                Registry.LocalMachine.OpenSubKey(value.Item1, true)?.DeleteValue(value.Item2, false);
            }
            TestCertificate.TrustedPublishers(store => store.Remove(publisher));
        }

        /// <summary>
        /// The console's start without its window (the WPF window manager does not load here): the
        /// mode and container that Configure builds, with the given window manager.
        /// </summary>
        internal static ConsoleStartup Start(IWindowManager windows, params string[] args)
        {
            var startup = new ConsoleStartup(ConsoleStartup.IsUserEnrollmentMode(args), null);
            startup.BuildContainer();

            var builder = new ContainerBuilder();
            builder.RegisterInstance(windows).As<IWindowManager>();
#pragma warning disable 618
            builder.Update(startup.Container);
#pragma warning restore 618
            return startup;
        }
    }
}
