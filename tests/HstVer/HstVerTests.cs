using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using HstVer;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The form's own methods, called on an instance whose controls are never built (no display).
    /// </summary>
    [Collection("Xvfb")]
    public class HstVerTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const string EmptyMd5 = "d41d8cd98f00b204e9800998ecf8427e";

        private static object Call(object form, string method, params object[] args)
        {
            return typeof(CPTFileValidtorForm).GetMethod(method, Any).Invoke(form, args);
        }

        [Fact]
        public void VerifyListsInstalledFilesAndReportsMissingChangedAndIntactOnes()
        {
            var list = new XmlDocument();
            list.LoadXml((string)typeof(CPTFileValidtorForm).Assembly.GetType("HstVer.Properties.Resources").GetProperty("filelist", Any).GetValue(null));
            Assert.Equal(43, list.SelectNodes("/FileList/FileInfo[starts-with(TargetDir, '%programfiles%')]").Count);

            var form = (CPTFileValidtorForm)FormatterServices.GetUninitializedObject(typeof(CPTFileValidtorForm));
            typeof(CPTFileValidtorForm).GetField("xDocOutput", Any).SetValue(form, Call(form, "CreateOuputStub"));
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "intact.dll"), "");
            File.WriteAllText(Path.Combine(dir, "changed.dll"), "changed");
            foreach (string name in new[] { "missing.dll", "changed.dll", "intact.dll" })
            {
                Call(form, "CheckFile", Path.Combine(dir, name), EmptyMd5);
            }

            var output = (XmlDocument)typeof(CPTFileValidtorForm).GetField("xDocOutput", Any).GetValue(form);
            var status = output.SelectNodes("/FileList/FileInfo/Status");
            Assert.Equal("File Doesn't exist", status[0].InnerText);
            Assert.Equal("Md5 mismatch", status[1].InnerText);
            Assert.Equal("OK", status[2].InnerText);
            Assert.Equal("PT Sign Not found", output.SelectSingleNode("/FileList/FileInfo/SignFile").InnerText);
        }

        [Fact]
        public void SoftpaqNameWithAmpersandKeepsTheOutputAndItsRows()
        {
            var form = (CPTFileValidtorForm)FormatterServices.GetUninitializedObject(typeof(CPTFileValidtorForm));
            typeof(CPTFileValidtorForm).GetField("m_sSoftPaqName", Any).SetValue(form, "Tools & Drivers");
            typeof(CPTFileValidtorForm).GetField("xDocOutput", Any).SetValue(form, Call(form, "CreateOuputStub"));
            Call(form, "CheckFile", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), EmptyMd5);

            var output = (XmlDocument)typeof(CPTFileValidtorForm).GetField("xDocOutput", Any).GetValue(form);
            Assert.Equal("Tools & Drivers", output.SelectSingleNode("/FileList/Softpaq/Name").InnerText);
            Assert.Equal("File Doesn't exist", output.SelectSingleNode("/FileList/FileInfo/Status").InnerText);
        }

        [Fact]
        public void ValidateTellsSignedFromUnsignedFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "hstver");
            object validator = Call(null, "IsValidPTSignatureMethod");
            Assert.NotNull(validator);
            Assert.False((bool)Call(null, "IsFilePTSigned", file, validator));
            using (new HpSign(file))
            {
                Assert.True((bool)Call(null, "IsFilePTSigned", file, validator));
            }
        }

        [Fact]
        public void AnyOtherArgumentExitsWithoutAWindow()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HstVer.exe");
            var start = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" /check") { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
