using System;
using System.IO;
using System.Text;
using Brivovik.WMI.Provider;
using Microsoft.Win32;
using Xunit;
using static Security.Tests.WmiProvider.WmiProviderFixture;

namespace Security.Tests.WmiProvider
{
    [Collection("WmiProvider")]
    public class AuthenticationPoliciesProviderTests
    {
        private const string Applications = @"HKEY_LOCAL_MACHINE\" + Policies + @"\Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}";

        public AuthenticationPoliciesProviderTests(WmiProviderFixture fixture) { fixture.Clean(); }

        [Fact]
        public void RulesAndDatesAreStoredAndReadBackNormalized()
        {
            var provider = new CM_AuthenticationPolicies();
            string response;
            Assert.Equal(0, CM_AuthenticationPolicies.put(Put("LogonPolicyAdmin=30, 255;1", "NaggingPeriodExpiresAdmin=2020-03-05 14:00", "NaggingPeriodReminderUser=7"), out response));
            Assert.Contains("<PolicyItem>FF</PolicyItem>", ReadPolicyFile(provider.PolicyFile));

            var rebound = new CM_AuthenticationPolicies();
            CM_AuthenticationPolicies.get(Get("LogonPolicyAdmin", "NaggingPeriodExpiresAdmin", "NaggingPeriodReminderUser"), out response);
            Assert.Equal("30,255,1", Value(response, "LogonPolicyAdmin"));
            Assert.Equal("2020-03-05", Value(response, "NaggingPeriodExpiresAdmin"));
            Assert.Equal("7", Value(response, "NaggingPeriodReminderUser"));
            GC.KeepAlive(rebound);
        }

        [Fact]
        public void GetAnswersFromTheFileAsItIsNow()
        {
            var provider = new CM_AuthenticationPolicies();
            string response;
            CM_AuthenticationPolicies.put(Put("RecoveryPolicy=4"), out response);
            File.Delete(provider.PolicyFile);

            Assert.Equal(0, CM_AuthenticationPolicies.get(Get("RecoveryPolicy"), out response));
            Assert.Null(Value(response, "RecoveryPolicy"));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void AnUnreadablePolicyFileFailsAPutAndIsKept()
        {
            var provider = new CM_AuthenticationPolicies();
            Directory.CreateDirectory(Path.GetDirectoryName(provider.PolicyFile));
            File.WriteAllText(provider.PolicyFile, "<AuthenticationPolicies", Encoding.Unicode);

            string response;
            Assert.NotEqual(0, CM_AuthenticationPolicies.put(Put("RecoveryPolicy=4"), out response));
            Assert.Equal("<AuthenticationPolicies", ReadPolicyFile(provider.PolicyFile));
            GC.KeepAlive(provider);
        }

        [Fact]
        public void LeavingManagedModeDeletesTheFileAndTheLocalPolicyKey()
        {
            var provider = new CM_AuthenticationPolicies();
            string response;
            CM_AuthenticationPolicies.put(Put("RecoveryPolicy=4"), out response);
            Registry.SetValue(Applications, "Rule", "4");

            CM_AuthenticationPolicies.get(Request("", "managed='false'"), out response);

            Assert.False(File.Exists(provider.PolicyFile));
            Assert.Null(Registry.GetValue(Applications, "Rule", null));
            Assert.Null(provider.RecoveryPolicy);
        }

        [Fact]
        public void DeleteWithoutAMatchingNameIsNoSuchName()
        {
            var provider = new CM_AuthenticationPolicies();
            string response;
            CM_AuthenticationPolicies.put(Put("RecoveryPolicy=4"), out response);
            CM_AuthenticationPolicies.exec(Exec("Delete", "Recovery"), out response);
            Assert.Equal((int)com.hp.siam.ItemDispositionCode.NoSuchName, (int)Items(response)[0].Attribute("code"));
            Assert.Equal("4", provider.RecoveryPolicy);
        }
    }
}
