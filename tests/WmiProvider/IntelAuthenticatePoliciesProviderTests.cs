using System;
using Brivovik.WMI.Provider;
using Microsoft.Win32;
using Xunit;
using static Security.Tests.WmiProvider.WmiProviderFixture;

namespace Security.Tests.WmiProvider
{
    /// <summary>
    /// The provider hands its policy to the engine (native stand-in) and keeps copies in the registry.
    /// </summary>
    [Collection("WmiProvider")]
    public class IntelAuthenticatePoliciesProviderTests
    {
        private const string Cache = @"HKEY_LOCAL_MACHINE\" + Policies + @"\Intel\IntelAuthenticate";
        private const string Policy = "UE9MSUNZ", Certificate = "Q0VSVA==", Thumbprint = "0AFF";
        private readonly WmiProviderFixture _fixture;

        public IntelAuthenticatePoliciesProviderTests(WmiProviderFixture fixture) { _fixture = fixture; }

        private static string Probe(string name)
        {
            string response;
            CM_IntelAuthenticatePolicies.get(Get(name), out response);
            return Value(response, name);
        }

        [Fact]
        public void PutStoresTheSignedPolicyCertificateAndThumbprintForTheEngine()
        {
            var provider = new CM_IntelAuthenticatePolicies();
            string response;
            Assert.Equal(0, CM_IntelAuthenticatePolicies.put(Put("IA=" + Policy, "IAPK=" + Certificate, "IATP=" + Thumbprint), out response));

            Assert.Equal(Convert.FromBase64String(Policy), (byte[])Registry.GetValue(Cache, "IA", null));
            Assert.Equal(Convert.FromBase64String(Certificate), (byte[])Registry.GetValue(Cache, "IAPK", null));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, (byte[])Registry.GetValue(Cache, "IATP", null));
            Assert.Equal("True", Probe("IsValidPolicyInstalled"));
            Assert.Equal("Active", Probe("IAState"));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void ExecResetMfaResetsTheEngineAndEmptiesTheCache()
        {
            var provider = new CM_IntelAuthenticatePolicies();
            string response;
            CM_IntelAuthenticatePolicies.put(Put("IA=" + Policy, "IAPK=" + Certificate, "IATP=" + Thumbprint), out response);

            Assert.Equal(0, CM_IntelAuthenticatePolicies.exec(Exec("ResetMfa"), out response));
            Assert.Equal("0", (string)Items(response)[0].Attribute("code"));
            Assert.Empty((byte[])Registry.GetValue(Cache, "IA", null));
            Assert.Equal("False", Probe("IsValidPolicyInstalled"));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void ProbesAreNotSettable()
        {
            var provider = new CM_IntelAuthenticatePolicies();
            string response;
            CM_IntelAuthenticatePolicies.put(Put("IAState=Active"), out response);
            Assert.Equal((int)com.hp.siam.ItemDispositionCode.UnsupportedPolicyName, (int)Items(response)[0].Attribute("code"));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void WithoutTheEngineAPutFailsAndSupportIsReportedMissing()
        {
            var provider = new CM_IntelAuthenticatePolicies();
            Registry.SetValue(EngineKey, "ImagePath", _fixture.Engine + ".missing");
            try
            {
                string response;
                Assert.Equal(new NotSupportedException().HResult, CM_IntelAuthenticatePolicies.put(Put("IA=" + Policy), out response));
                Assert.Equal("NotSupported", Probe("Supported"));
            }
            finally
            {
                Registry.SetValue(EngineKey, "ImagePath", _fixture.Engine);
            }
            GC.KeepAlive(provider);
        }
    }
}
