/*
 * Stores per-application policy XML files in a data directory found through the registry, and
 * signals the native library and a registry timestamp when one changes. PolicyFilePath turns a
 * bare name into a .xml path under that directory; Save and Delete use it, then call NotifyChange
 * with the name minus its extension. Load is lenient and returns null on any failure, while Save
 * and Delete log and rethrow. ClearLocalPolicies removes named values and subkeys from the
 * policies registry key.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using Brivovik.Common;
using com.hp.siam;
namespace Brivovik.WMI.Provider
{
    internal static class PolicyStore
    {
        /// <summary>
        /// Passed to the native change notification as an int; NotifyChange passes the workgroup
        /// source.
        /// </summary>
        private enum DP_POLICY_SOURCE_ENUM : int
        {
            DP_POLICY_SOURCE_GROUPPOLICY = 0,

            DP_POLICY_SOURCE_WORKGROUP = 1,

            DP_POLICY_SOURCE_GPEXTENSION = 2,
        }

        private const string directory = @"DdpeData\";

        /// <summary>
        /// The value is read from the 64-bit registry view, so a 32-bit process still finds it; the
        /// directory name is appended to the installed path.
        /// </summary>
        public static string PolicyPath
        {
            get
            {
                return Path.Combine(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\NorteNor", false).GetValue("NorteNorPath", "") as string, directory);
            }
        }

        /// <summary>
        /// Appends .xml only when it is missing, ignoring case: "Apps" becomes "Apps.xml" and
        /// "Apps.XML" is kept as is. Null or whitespace throws ArgumentException.
        /// </summary>
        public static string PolicyFilePath(string filename)
        {
            if (String.IsNullOrWhiteSpace(filename))
                throw new ArgumentException("filename");
            if (!filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                filename += ".xml";
            return Path.Combine(PolicyPath, filename);
        }

        public static string Load(string filename)
        {
            using (var t = Logger.Instance.scope(typeof(PolicyStore), "Load", LogLevel.Debug))
            {
                try
                {
                    // Files are read as UTF-16. A missing file is logged at info level and any
                    // other error at error level; both give null, so callers cannot tell them
                    // apart by the result.
                    return File.ReadAllText(PolicyFilePath(filename), Encoding.Unicode);
                }
                catch (FileNotFoundException)
                {
                    t.info("File '{0}' does not exist", filename);
                    return null;
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                    return null;
                }
            }
        }

        public static void Save(string filename, string data)
        {
            using (var t = Logger.Instance.scope(typeof(PolicyStore), "Save", LogLevel.Debug))
            {
                try
                {
                    // Whitespace-only data is rejected as well as empty data, so Save never writes
                    // an empty policy file.
                    if (String.IsNullOrWhiteSpace(filename))
                        throw new ArgumentException("filename");
                    if (String.IsNullOrWhiteSpace(data))
                        throw new ArgumentException("data");

                    var directory = PolicyPath;
                    // CreateDirectory also creates missing parent directories, so the first save
                    // works before the directory exists.
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    if (!filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        filename += ".xml";

                    var path = PolicyFilePath(filename);

                    File.WriteAllText(path, data, Encoding.Unicode);
                    t.verbose("policies saved to '{0}'", path);

                    // The notification receives the bare name, so "Apps.xml" gives "Apps", which
                    // also names the Applications registry subkey.
                    NotifyChange(Path.GetFileNameWithoutExtension(filename));
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                    throw;
                }
            }
        }

        public static void Delete(string filename)
        {
            using (var t = Logger.Instance.scope(typeof(PolicyStore), "Delete", LogLevel.Debug))
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(filename))
                        throw new ArgumentException("filename");

                    var directory = PolicyPath;
                    if (!filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        filename += ".xml";

                    var path = PolicyFilePath(filename);

                    // A file that does not exist is treated as already deleted: nothing is removed
                    // and no notification is sent.
                    if (!File.Exists(path))
                        return;

                    File.Delete(path);
                    t.verbose("policies in '{0}' are deleted", path);

                    NotifyChange(Path.GetFileNameWithoutExtension(filename));
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes each named value and each named subkey tree under the policies key, skipping any
        /// subkey called Default in any letter case. Missing subkeys are ignored because
        /// throwOnMissingSubKey is false. Errors are logged, not thrown, so deletions made before a
        /// failure stay done.
        /// </summary>
        public static void ClearLocalPolicies(IEnumerable<string> values, IEnumerable<string> keys)
        {
            using (var t = Logger.Instance.scope(typeof(PolicyStore), "ClearLocalPolicies", LogLevel.Debug))
            {
                try
                {
                    var localMachine = Microsoft.Win32.Registry.LocalMachine;
                    var policies = localMachine.OpenSubKey(@"SOFTWARE\NorteNor\Policies", true);
                    if (values != null)
                        foreach (var name in values)
                            policies.DeletePolicyValue(name);
                    if (keys != null)
                        foreach (var name in keys.Where(name => !name.Equals("Default", StringComparison.InvariantCultureIgnoreCase)))
                            policies.DeleteSubKeyTree(name, false);
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                }
            }
        }

        /// <summary>
        /// Errors here are logged and swallowed, so a completed file write or delete is not
        /// reported as failed when notification fails. A negative native result only logs a
        /// warning, and the timestamp is still written.
        /// </summary>
        private static void NotifyChange(string name)
        {
            using (var t = Logger.Instance.scope(typeof(PolicyStore), "NotifyChange", LogLevel.Debug))
            {
                try
                {
                    var result = DPFPAppPolicyChanged(DP_POLICY_SOURCE_ENUM.DP_POLICY_SOURCE_WORKGROUP, name);
                    if (result < 0)
                    {
                        t.warn("DPFPAppPolicyChanged returned 0x{0:X}", result);
                    }

                    Registry.SetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Policies\Applications\{name}", "_LastUpdatedTimestamp", DateTime.Now.ToString(@"o"));
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                }
            }
        }

        [DllImport("DPFPApi.dll", CharSet = CharSet.Unicode)]
        private static extern int DPFPAppPolicyChanged(DP_POLICY_SOURCE_ENUM policySource, string szDataID);

        [DllImport("user32.dll", SetLastError = true, BestFitMapping = false)]
        internal static extern IntPtr SendMessageTimeout(IntPtr hWnd, int Msg, IntPtr wParam, string lParam, uint fuFlags, uint uTimeout, IntPtr lpdwResult);
    }
}
