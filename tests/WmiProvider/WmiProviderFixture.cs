using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.WmiProvider
{
    [CollectionDefinition("WmiProvider")]
    public class WmiProviderCollection : ICollectionFixture<WmiProviderFixture> { }

    /// <summary>
    /// Points the providers' settings at this machine: the install path (policy folder) at a temporary
    /// folder and the engine's ImagePath at its native stand-in; every key and value made is removed.
    /// </summary>
    public sealed class WmiProviderFixture : IDisposable
    {
        public const string Policies = @"SOFTWARE\NorteNor\Policies";
        public const string EngineKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Intel Authenticate\Engine";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "wmi-provider-" + Guid.NewGuid().ToString("N"));
        public readonly string Engine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAgentEngine.so");
        private readonly object _previousPath;
        private readonly bool _hadIntel = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel") != null;

        public WmiProviderFixture()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NorteNor"))
            {
                _previousPath = key.GetValue("NorteNorPath");
                key.SetValue("NorteNorPath", Root + Path.DirectorySeparatorChar);
            }
            Registry.SetValue(EngineKey, "ImagePath", Engine);
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NorteNor"))
            {
                if (_previousPath == null) key.DeleteValue("NorteNorPath", false);
                else key.SetValue("NorteNorPath", _previousPath);
            }
            foreach (var name in new[] { @"Applications\DP_WgClient_Data", @"Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}", "Intel", "CredPIN" })
                Registry.LocalMachine.DeleteSubKeyTree(Policies + "\\" + name, false);
            Registry.LocalMachine.DeleteSubKeyTree(_hadIntel ? @"SOFTWARE\Intel\Intel Authenticate" : @"SOFTWARE\Intel", false);
            foreach (var name in new[] { Policies + @"\Applications", Policies, @"SOFTWARE\NorteNor" })
                using (var key = Registry.LocalMachine.OpenSubKey(name))
                    if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0)
                        Registry.LocalMachine.DeleteSubKey(name, false);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        /// <summary>
        /// Each test starts without policy files.
        /// </summary>
        public void Clean()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        public static string Request(string directives, string attributes = "") => "<request " + attributes + ">" + directives + "</request>";
        public static string Get(params string[] names) => Request(string.Concat(names.Select(n => $"<get name='{n}'/>")));
        public static string Put(params string[] nameValues) => Request(string.Concat(nameValues.Select(nv => nv.Split(new[] { '=' }, 2)).Select(nv => $"<put name='{nv[0]}' value='{nv[1]}'/>")));
        public static string Exec(string method, params string[] values) => Request($"<exec method='{method}'>" + string.Concat(values.Select(v => $"<parameter value='{v}'/>")) + "</exec>");

        /// <summary>
        /// The response items of a response document.
        /// </summary>
        public static XElement[] Items(string response) => XElement.Parse(response).Elements().ToArray();

        public static string Value(string response, string name) => (string)Items(response).Single(i => (string)i.Attribute("name") == name).Attribute("value");

        public static string ReadPolicyFile(string path) => File.Exists(path) ? File.ReadAllText(path, Encoding.Unicode) : null;
    }
}
