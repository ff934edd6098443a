using System;
using System.IO;
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Loads the plug-ins listed under a <see cref="PluginIds"/> key, as <see cref="PluginRegistrar"/>
    /// writes them: each value names a configuration file whose modules are loaded from the
    /// file's folder, only from assemblies that pass the signature check.
    /// </summary>
    public static class PluginRegistrationExtensions
    {
        public static void RegisterPlugins(this ContainerBuilder builder, string pluginsKey)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            using (var key = Registry.LocalMachine.OpenSubKey(pluginsKey))
            {
                if (key == null) return;

                foreach (var pluginName in key.GetValueNames())
                {
                    var fileName = key.GetValue(pluginName) as string;
                    if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
                    {
                        CustomModuleRegistrar.DP.Trace.Message($"{pluginName}: configuration file '{fileName}' not found");
                        continue;
                    }

                    // A JSON file (each plug-in ships <Assembly>.plugin.json), laid out as Autofac.Configuration reads it.
                    var configuration = new ConfigurationBuilder().AddJsonFile(fileName).Build();

                    using (var signatureVerifier = new AuthenticodeSignatureVerifier())
                    {
                        new CustomModuleRegistrar(fileName, Path.GetDirectoryName(fileName), signatureVerifier).RegisterConfiguredModules(builder, configuration);
                    }
                }
            }
        }
    }
}
