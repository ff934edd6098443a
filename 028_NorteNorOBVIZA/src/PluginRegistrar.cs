/*
 * Records and removes plugin configuration file names as string values under a key in
 * HKEY_LOCAL_MACHINE. The public methods reject any blank argument, then hand off to private
 * helpers that repeat the write or delete in both the 32-bit and the 64-bit registry views, so the
 * value exists whichever view a reader uses. The plugin name is the value name and the file name
 * is its data.
 */
using System;
using Microsoft.Win32;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Handles plugin registration
    /// </summary>
    public static class PluginRegistrar
    {
        /// <summary>
        /// Each view is opened separately because RegistryView chooses between the redirected and
        /// native parts of the hive; CreateSubKey builds any missing key path, and SetValue
        /// overwrites an existing value of the same name.
        /// </summary>
        static void SetValue (string value, string valueName, string keyName)
        {
            RegistryHive hive = RegistryHive.LocalMachine;

            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                using (RegistryKey subKey = key.CreateSubKey(keyName, true))
                {
                    subKey.SetValue(valueName, value);
                }
            }

            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (RegistryKey subKey = key.CreateSubKey(keyName, true))
                {
                    subKey.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Removes the value from both the 32-bit and the 64-bit HKLM views.
        /// </summary>
        static void DeleteValue (string valueName, string keyName)
        {
            const RegistryHive hive = RegistryHive.LocalMachine;

            foreach (RegistryView view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(hive, view))
                {
                    using (RegistryKey subKey = key.OpenSubKey(keyName, true))
                    {
                        // If the key does not exist in this view, there is nothing to remove
                        // there.
                        if (subKey == null)
                        {
                            continue;
                        }

                        // Passing false makes a missing value name a no-op instead of an
                        // exception.
                        subKey.DeleteValue(valueName, false);
                    }
                }
            }
        }

        public static void AddConfigurationFile(string registryKey, string pluginName, string fileName)
        {
            if (string.IsNullOrWhiteSpace(pluginName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(pluginName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(registryKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(registryKey));
            }

            // Argument order differs from this method's signature: the file name becomes the data
            // and the plugin name the value name.
            SetValue(fileName, pluginName, registryKey);
        }

        public static void DeleteConfigurationFile(string registryKey, string pluginName)
        {
            if (string.IsNullOrWhiteSpace(pluginName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(pluginName));
            }
            if (string.IsNullOrWhiteSpace(registryKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(registryKey));
            }

            DeleteValue(pluginName, registryKey);
        }
    }
}
