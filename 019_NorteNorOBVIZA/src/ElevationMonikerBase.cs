/*
 * Writes and removes the machine-wide registry entries that let a COM class be created through the
 * elevation moniker. The COM registration hooks delegate to the static helper. The helper reads
 * the branding DLL path to build the display name, writes the AppID with its surrogate and access
 * values, links the class id to it and enables elevation. The out-of-process variant adds a local
 * server command that starts the console executable for the type. Each step logs to the console
 * and rethrows on error, and writing under HKLM needs administrator rights.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA
{
    public class ElevationMonikerBase
    {
        /// <summary>
        /// Run by COM registration of the assembly for each registered type; both hooks pass that
        /// type straight on.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            ElevationMonikerRegistration.RegisterForElevation(t);
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            ElevationMonikerRegistration.UnregisterForElevation(t);
        }
    }

    public static class ElevationMonikerRegistration
    {
        public static readonly Guid AppId = new Guid("0647C61A-6050-4659-BA49-605B8A50F663");

        public static void RegisterForElevation(Type type)
        {
            string configPath;
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\NorteNor\Branding\Common"))
            {

                // A missing branding key is printed before it is thrown, so the failure shows in
                // the registration tool's console output.
                if (key == null)
                {
                    var ex = new InvalidOperationException("Branding DLL is not found");
                    Console.WriteLine(ex.Message);
                    throw ex;
                }

                configPath = (string)key.GetValue("DLLPath");
            }
            // Formats an indirect string pointing into the branding DLL at configPath, used as the
            // class's localized display name.
            RegisterForElevation(type, AppId, string.Format("@{0},-103", configPath));
        }

        public static void RegisterForElevation(Type type, Guid appId, string localizedString)
        {
            try
            {
                // Validation sits inside the try, so bad arguments are logged like any other
                // failure before being rethrown.
                if (type == null) throw new ArgumentNullException("type");
                if (appId == Guid.Empty) throw new ArgumentException("Value cannot be empty.", "appId");
                if (String.IsNullOrWhiteSpace(localizedString)) throw new ArgumentException("Value cannot be null or whitespace.", "localizedString");

                var guidAttribute = type.GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().FirstOrDefault();
                if (guidAttribute == null) throw new ArgumentException("Type must contain GuidAttribute.", "type");

                // Both ids are written in braced form, which matches how the registry key names
                // and the AppID value are written below.
                string appIdString = appId.ToString("B");
                string classIdString = new Guid(guidAttribute.Value).ToString("B");

                Console.WriteLine(string.Format("type: {0}", type));
                Console.WriteLine(string.Format("appid: {0}", appIdString));
                Console.WriteLine(string.Format("clsid: {0}", classIdString));
                Console.WriteLine(string.Format("localizedString: {0}", localizedString));

                using (var appIdKey = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\Classes\AppID\{0}", appIdString), true))
                {
                    appIdKey.SetValue("DllSurrogate", "");
                    // The access permission is built from an SDDL string and stored in its binary
                    // security-descriptor form, the format written to AccessPermission.
                    var appIdSecurity = new RawSecurityDescriptor("O:BAG:BAD:(A;;0x3;;;IU)(A;;0x3;;;SY)");
                    var appIdSecurityBytes = new byte[appIdSecurity.BinaryLength];
                    appIdSecurity.GetBinaryForm(appIdSecurityBytes, 0);
                    appIdKey.SetValue("AccessPermission", appIdSecurityBytes, RegistryValueKind.Binary);
                }

                using (var classIdKey = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\Classes\CLSID\{0}", classIdString), true))
                {
                    // The AppID value ties the class to the AppID key above, and LocalizedString
                    // supplies the name the elevation prompt uses.
                    classIdKey.SetValue("AppID", appIdString);
                    classIdKey.SetValue("LocalizedString", localizedString);
                }

                using (var elevationKey = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\Classes\CLSID\{0}\Elevation", classIdString), true))
                {
                    // Setting Enabled to 1 is what allows the class to be created through the
                    // elevation moniker.
                    elevationKey.SetValue("Enabled", 1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Registers the class for elevation like <see cref="RegisterForElevation(Type)"/>, but to
        /// run in the console process started in its out-of-process server mode rather than in the
        /// default surrogate.
        /// </summary>
        public static void RegisterForElevationOutOfProc(Type type)
        {
            // The full surrogate registration runs first, so the GuidAttribute is already known to
            // exist when First is called below.
            RegisterForElevation(type);

            var guidAttribute = type.GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().First();
            // The console executable is expected to sit in the same folder as this assembly.
            var console = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ElevationMonikerRegistration).Assembly.Location), "NorteNor.OBVIZA.Console.exe");
            using (var localServerKey = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\Classes\CLSID\{0:B}\LocalServer32", new Guid(guidAttribute.Value)), true))
            {
                // The default value is the server command line; both the path and the
                // assembly-qualified type name are quoted because either may contain spaces.
                localServerKey.SetValue("", string.Format("\"{0}\" -mode:OutOfProc \"{1}\"", console, type.AssemblyQualifiedName));
            }
        }

        public static void UnregisterForElevation(Type type)
        {
            UnregisterForElevation(type, AppId);
        }

        /// <summary>
        /// Removes only the class key with all its subkeys, including Elevation and LocalServer32.
        /// The AppID key stays, and appId is only validated and logged.
        /// </summary>
        public static void UnregisterForElevation(Type type, Guid appId)
        {
            try
            {
                if (type == null) throw new ArgumentNullException("type");
                if (appId == Guid.Empty) throw new ArgumentException("Value cannot be empty.", "appId");

                var guidAttribute = type.GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().FirstOrDefault();
                if (guidAttribute == null) throw new ArgumentException("Type must contain GuidAttribute.", "type");

                Console.WriteLine(string.Format("type: {0}", type));
                Console.WriteLine(string.Format("appId: {0}", appId));

                // Passing false means an already missing key is not treated as an error.
                Registry.LocalMachine.DeleteSubKeyTree(string.Format(@"Software\Classes\CLSID\{0:B}", new Guid(guidAttribute.Value)), false);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                throw;
            }
        }
    }
}
