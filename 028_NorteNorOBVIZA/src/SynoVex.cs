/*
 * Holds two process-wide settings. One is a flag set from the machine registry by the Load method;
 * the other is the credential types allowed for enrollment, which default to all.
 */
namespace NorteNor.OBVIZA
{
    using System;
    using System.IO;
    using NorteNor.Interop;
    using Microsoft.Win32;
    using static NorteNor.DP;

    public static class SynoVex
    {
        public static bool IsIntelAuthenticateEnabled { get; set; }

        public static CredentialTypes EnrollmentCredentialTypes { get; set; } = CredentialTypes.All;

        public static void LoadIsIntelAuthenticateEnabled()
        {
            try
            {
                // The key is opened read-only. A missing key gives null, which leaves the path
                // null and the flag false.
                using (var ia = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\Intel Authenticate\Engine", false))
                {
                    var path = ia?.GetValue("ImagePath", null) as string;
                    // True only when ImagePath is a non-empty string naming a file that exists.
                    IsIntelAuthenticateEnabled = !string.IsNullOrEmpty(path) && File.Exists(path);
                }
            }
            catch (Exception ex)
            {
                // On failure, the error is traced and the flag keeps its previous value.
                Trace.Error(ex);
            }
        }
    }
}
