using System;
using System.IO;
using System.Linq;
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
