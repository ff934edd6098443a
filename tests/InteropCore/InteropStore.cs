using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace Security.Tests.InteropCore
{
    /// <summary>
    /// Points the DPFPApi stand-in at a fresh store file of its own; group-policy values are
    /// seeded as store lines, as a domain would deliver them to the service.
    /// </summary>
    internal static class InteropStore
    {
        public const string Password = "Secret123";

        [DllImport("AgentEngine")] public static extern int SetAdministrativeCredential(IntPtr handle, byte[] p7b, int p7bSize, byte[] thumbprint, int thumbprintSize);
        [DllImport("AgentEngine")] public static extern int SetSignedPolicy(IntPtr handle, byte[] policy, int size);
        [DllImport("AgentEngine")] public static extern int ResetMfa(IntPtr handle);

        /// <summary>
        /// Installs a policy in the agent engine's stand-in as 037's MfaPolicy does (administrative
        /// credential, then the signed policy). The engine's state is process-wide: ResetMfa removes it.
        /// </summary>
        public static void InstallEnginePolicy()
        {
            SetAdministrativeCredential(new IntPtr(1), new byte[] { 1 }, 1, new byte[] { 2 }, 1);
            SetSignedPolicy(new IntPtr(1), new byte[] { 3 }, 1);
        }

        public static string Fresh()
        {
            var path = Path.Combine(Path.GetTempPath(), "dpfpapi-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DPFPAPI_STORE", path);
            return path;
        }

        public static void SetGroupPolicy(string path, string key, int type, string value)
        {
            File.AppendAllText(path, "G\t" + Hex(key) + "\t0\t" + type + "\t" + Hex(value) + "\n");
        }

        public static IUserName NewUserName()
        {
            return UserName.Parse("VM\\u" + Guid.NewGuid().ToString("N").Substring(0, 10));
        }

        public static SecureString Secure(string text)
        {
            var result = new SecureString();
            foreach (var c in text)
                result.AppendChar(c);
            return result;
        }

        private static string Hex(string text)
        {
            return string.Concat(Encoding.UTF8.GetBytes(text).Select(b => b.ToString("x2")));
        }
    }
}
