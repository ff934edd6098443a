/*
 * Reads, writes and deletes named values under a subkey of a chosen hive and registry view,
 * converting values that are read to the requested type. GetValue wraps TryGetValue and falls back
 * to a default when the key or value is missing or cannot be converted. SetValue and DeleteValue
 * open the key writable and throw InvalidOperationException when the key does not exist, since
 * neither creates it.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace NorteNor.Interop
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Any false result from TryGetValue, whether the key is missing, the value is missing or
        /// conversion fails, yields defaultValue instead.
        /// </summary>
        public static T GetValue<T>(string valueName, string keyName, T defaultValue = default(T), RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Default)
        {
            T value;
            if (!TryGetValue<T>(out value, valueName, keyName, hive, view))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Only InvalidCastException and FormatException become false; other exceptions, such as
        /// Enum.Parse failing on an unknown name, reach the caller.
        /// </summary>
        public static bool TryGetValue<T>(out T value, string valueName, string keyName, RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Default)
        {
            // Assigned first so the out parameter holds default(T) on every false return.
            value = default(T);
            try
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = localKey.OpenSubKey(keyName, false))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // GetValue returns null when the named value does not exist.
                    object rawValue = key.GetValue(valueName);
                    if (rawValue == null)
                    {
                        return false;
                    }

                    int tranformedValue = 0;
                    if (typeof(T).IsEnum)
                    {
                        // Enums are parsed case-insensitively from the value's string form, which
                        // may be a member name or a number.
                        value = (T)Enum.Parse(typeof(T), rawValue.ToString(), true);
                    }
                    else if (typeof(T) == typeof(bool) && 
                            rawValue is string &&
                            Int32.TryParse((string)rawValue, out tranformedValue))
                    {
                        value = (T)Convert.ChangeType(tranformedValue, typeof(T), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // The invariant culture keeps string-to-number conversion independent of
                        // the machine's locale; a DWORD value read as an Int32 converts to the
                        // requested numeric type here.
                        value = (T)Convert.ChangeType(rawValue, typeof(T), CultureInfo.InvariantCulture);
                    }

                    return true;
                }
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static void SetValue<T>(T value, string valueName, string keyName, RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Default)
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey key = localKey.OpenSubKey(keyName, true))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("Specific key not exists " + keyName + ".");
                }

                if (typeof(T) == typeof(bool))
                {
                    // Booleans are stored as DWORD, so true is written as 1; a later read returns
                    // Int32 1, which the general conversion turns back into true.
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                }
                else
                {
                    // For other types the value kind is inferred by RegistryKey.SetValue from the
                    // runtime type.
                    key.SetValue(valueName, value);
                }
            }
        }

        public static void DeleteValue(string valueName, string keyName, RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Default)
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey key = localKey.OpenSubKey(keyName, true))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("Specific key not exists " + keyName + ".");
                }

                // Passing false makes a missing value a silent no-op; only a missing key throws.
                key.DeleteValue(valueName, false);
            }
        }
    }
}
