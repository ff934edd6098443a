using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Brivovik.WMI.Provider;
using Microsoft.Win32;
using Xunit;
using static Security.Tests.WmiProvider.WmiProviderFixture;

namespace Security.Tests.WmiProvider
{
    /// <summary>
    /// CM_Policies as the WMI host drives it: bound through its constructor, then its static tasks.
    /// </summary>
    [Collection("WmiProvider")]
    public class PoliciesProviderTests
    {
        private static readonly XNamespace Ns = "http://schemas.nortenor.com/2012/wg/settings:v2";

        public PoliciesProviderTests(WmiProviderFixture fixture) { fixture.Clean(); }

        private static string StoredData(CM_Policies provider, string name) =>
            XDocument.Parse(ReadPolicyFile(provider.PolicyFile)).Descendants(Ns + "Item").Where(i => (string)i.Element(Ns + "Name") == name).Select(i => (string)i.Element(Ns + "Data")).SingleOrDefault();

        [Fact]
        public void GetReturnsTheStoredPolicy()
        {
            var provider = new CM_Policies();
            Directory.CreateDirectory(Path.GetDirectoryName(provider.PolicyFile));
            File.WriteAllText(provider.PolicyFile,
                "<WgClient_Data xmlns='http://schemas.nortenor.com/2012/wg/settings:v2'><Version>1</Version><Items><Group><Name>Policies</Name>" +
                "<Type>registry</Type><Root>SOFTWARE\\NorteNor\\Policies</Root><Attributes>HKEY_LOCAL_MACHINE</Attributes><Replace>true</Replace>" +
                "<Item Id='PinMinLength'><Name>CredPIN\\PinMinLength</Name><Type>REG_DWORD</Type><Data>A</Data></Item></Group></Items></WgClient_Data>", Encoding.Unicode);
            provider.Reset();

            string response;
            Assert.Equal(0, CM_Policies.get(Get("PinMinLength"), out response));

            var item = Items(response).Single();
            Assert.Equal("10", (string)item.Attribute("value"));
            Assert.Equal("UInt32", (string)item.Attribute("interpretAs"));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void PutIsStoredAndReadBack()
        {
            var provider = new CM_Policies();
            string response;
            Assert.Equal(0, CM_Policies.put(Put("PinMinLength=12", "PasswordBypassMaxAttempts=3"), out response));
            Assert.All(Items(response), i => Assert.Equal("0", (string)i.Attribute("code")));
            Assert.Equal("C", StoredData(provider, @"CredPIN\PinMinLength"));

            var rebound = new CM_Policies();
            CM_Policies.get(Get("PinMinLength", "PasswordBypassMaxAttempts"), out response);
            Assert.Equal("12", Value(response, "PinMinLength"));
            Assert.Equal("3", Value(response, "PasswordBypassMaxAttempts"));
            GC.KeepAlive(rebound);
        }

        [Fact]
        public void ANewFileKeepsTheReplaceSettingOfItsGroups()
        {
            var provider = new CM_Policies();
            string response;
            CM_Policies.put(Put("PinMinLength=12"), out response);

            var groups = XDocument.Parse(ReadPolicyFile(provider.PolicyFile)).Descendants(Ns + "Group");
            Assert.Equal(new[] { "true", "true" }, groups.Select(g => (string)g.Element(Ns + "Replace")));
        }

        [Fact]
        public void AnUnreadablePolicyFileFailsAPutAndIsKept()
        {
            var provider = new CM_Policies();
            Directory.CreateDirectory(Path.GetDirectoryName(provider.PolicyFile));
            File.WriteAllText(provider.PolicyFile, "<WgClient_Data", Encoding.Unicode);

            string response;
            Assert.NotEqual(0, CM_Policies.put(Put("PinMinLength=12"), out response));
            Assert.Equal("<WgClient_Data", ReadPolicyFile(provider.PolicyFile));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void ExecDeleteRemovesThePolicyFromTheFile()
        {
            var provider = new CM_Policies();
            string response;
            CM_Policies.put(Put("PinMinLength=6", "PinMaxLength=8"), out response);

            Assert.Equal(0, CM_Policies.exec(Exec("Delete", "PinMinLength", "NoSuchPolicy"), out response));
            Assert.Equal("0", (string)Items(response).Single().Attribute("code"));
            Assert.Null(StoredData(provider, @"CredPIN\PinMinLength"));
            Assert.Equal("8", StoredData(provider, @"CredPIN\PinMaxLength"));
            Assert.Null(provider.PinMinLength);
        }

        [Fact]
        public void ResetRereadsTheFileAndApplyWritesTheProperties()
        {
            var provider = new CM_Policies();
            provider.BluetoothSilentAuthentication = "true";
            provider.Apply();
            Assert.Equal("1", StoredData(provider, @"Bluetooth\SilentAuthentication"));

            File.WriteAllText(provider.PolicyFile, ReadPolicyFile(provider.PolicyFile).Replace("<Data>1</Data>", "<Data>0</Data>"), Encoding.Unicode);
            provider.Reset();
            Assert.Equal("False", provider.BluetoothSilentAuthentication);
        }

        [Fact]
        public void MalformedOrEmptyDocumentsAreRefused()
        {
            var provider = new CM_Policies();
            string response;
            Assert.Equal((int)com.hp.siam.DocumentDispositionCode.DDC_MalformedDocument, CM_Policies.put("<request><put name='PinMinLength'", out response));
            Assert.Equal("", response);
            Assert.Equal(1, CM_Policies.get(" ", out response));
            Assert.Null(response);
            GC.KeepAlive(provider);
        }

        [Fact]
        public void ManagedModeTakesThePolicyAndLeavingItClearsTheLocalPolicies()
        {
            var provider = new CM_Policies();
            string response;
            try
            {
                CM_Policies.put(Request("<put name='PinMinLength' value='8'/>", "managed='true'"), out response);
                Assert.Equal("8", StoredData(provider, @"CredPIN\PinMinLength"));
                Assert.Throws<UnauthorizedAccessException>(() => provider.Apply());
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Policies + @"\CredPIN", "PinMinLength", 8);
            }
            finally
            {
                CM_Policies.get(Request("", "managed='false'"), out response);
            }

            Assert.False(File.Exists(provider.PolicyFile));
            Assert.Null(Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Policies + @"\CredPIN", "PinMinLength", null));
            Assert.Null(provider.PinMinLength);
            provider.Apply();
        }

        [Fact]
        public void MappedValuesAreStoredInTheirFileForms()
        {
            var provider = new CM_Policies();
            string response;
            CM_Policies.put(Put("SpareKeyTypes=255", "SpareKeyEnabled=5", "MFAWindowsLogonEnabled=TRUE", "PinMaxLength=-1", "SpareKeyCustomQuestion1=  Pet? "), out response);

            Assert.Equal("FF", StoredData(provider, @"SpareKey\SpareKeyTypesAllowed"));
            Assert.Equal("1", StoredData(provider, @"SpareKey\SpareKeyAllowed"));
            Assert.Equal("true", StoredData(provider, "OS"));
            Assert.Null(StoredData(provider, @"CredPIN\PinMaxLength"));
            Assert.Equal("Pet?", StoredData(provider, @"SpareKey\CustomQuestion101"));
            Assert.Equal("True", provider.SpareKeyEnabled);
        }

        [Fact]
        public void UnknownNamesAndMethodsAreNotFound()
        {
            var provider = new CM_Policies();
            string response;
            CM_Policies.get(Get("pinminlength"), out response);
            Assert.Equal((int)com.hp.siam.ItemDispositionCode.PropertyNotFound, (int)Items(response).Single().Attribute("code"));
            CM_Policies.exec(Exec("Delete", "NoSuchPolicy"), out response);
            Assert.Equal((int)com.hp.siam.ItemDispositionCode.PropertyNotFound, (int)Items(response).Single().Attribute("code"));
            CM_Policies.exec(Exec("Purge", "PinMinLength"), out response);
            Assert.Equal((int)com.hp.siam.ItemDispositionCode.PropertyNotFound, (int)Items(response).Single().Attribute("code"));
            GC.KeepAlive(provider);
        }
    }
}
