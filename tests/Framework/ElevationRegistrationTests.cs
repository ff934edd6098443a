using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NorteNor.OBVIZA;
using Xunit;

namespace Security.Tests
{
    /// <summary>A class registered for out-of-process elevation is started by the console in its COM server mode.</summary>
    public class ElevationRegistrationTests
    {
        private const string BrandingKey = @"Software\NorteNor\Branding\Common";
        private const string AppIdKey = @"Software\Classes\AppID\{0647C61A-6050-4659-BA49-605B8A50F663}";
        private const string ClassKey = @"Software\Classes\CLSID\{5E1B0C2D-7F3A-4C89-9D1E-2A6B4F8C0E31}";

        [Guid("5E1B0C2D-7F3A-4C89-9D1E-2A6B4F8C0E31")]
        public class ElevatedSettings
        {
        }

        [Fact]
        public void ClassRegisteredForOutOfProcessElevationStartsInTheConsoleServerMode()
        {
            var hadBranding = Registry.LocalMachine.OpenSubKey(BrandingKey) != null;
            var hadAppId = Registry.LocalMachine.OpenSubKey(AppIdKey) != null;
            if (!hadBranding) Registry.LocalMachine.CreateSubKey(BrandingKey).SetValue("DLLPath", "branding.dll");
            try
            {
                ElevationMonikerRegistration.RegisterForElevationOutOfProc(typeof(ElevatedSettings));

                var command = (string)Registry.LocalMachine.OpenSubKey(ClassKey + @"\LocalServer32").GetValue("");
                var match = Regex.Match(command, "^\"(?<exe>[^\"]+)\" (?<mode>-mode:OutOfProc) \"(?<type>[^\"]+)\"$");
                Assert.True(match.Success, command);
                Assert.Equal("NorteNor.OBVIZA.Console.exe", Path.GetFileName(match.Groups["exe"].Value));
                Assert.Equal(typeof(ElevatedSettings), Type.GetType(match.Groups["type"].Value));
                Assert.Equal(1, Registry.LocalMachine.OpenSubKey(ClassKey + @"\Elevation").GetValue("Enabled"));
                Assert.Equal("{0647C61A-6050-4659-BA49-605B8A50F663}", (string)Registry.LocalMachine.OpenSubKey(ClassKey).GetValue("AppID"), ignoreCase: true);

                ElevationMonikerRegistration.UnregisterForElevation(typeof(ElevatedSettings));
                Assert.Null(Registry.LocalMachine.OpenSubKey(ClassKey));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ClassKey, false);
                if (!hadAppId) Registry.LocalMachine.DeleteSubKeyTree(AppIdKey, false);
                if (!hadBranding) Registry.LocalMachine.DeleteSubKeyTree(BrandingKey, false);
            }
        }
    }
}
