using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.InteropCore
{
    [Collection("DPApiCore")]
    public class DPApiCoreTests
    {
        private const string NetworkSupportKey = "27487547-DDE4-42B8-B69B-9E61CBC46144";
        private const string SelfEnrollmentKey = "58B77664-3602-406D-B428-23479CEBE4E3";
        private const string LogonAdminNaggingPeriodKey = "FBDAA0D9-89F4-4059-92B0-ACD566ADCA71";

        [Fact]
        public void PolicyIsReadAndWrittenWithinItsEditRights()
        {
            Fresh();
            using (var core = new DPApiCore())
            {
                var policy = core.GetPolicy(NetworkSupportKey);
                Assert.Equal(true, policy.Read(PolicySource.EffectivePolicy));
                policy.Write(false);
                Assert.Equal(false, core.GetPolicyValue(NetworkSupportKey, true));
                policy.Delete();
                Assert.Equal(true, policy.Read(PolicySource.EffectivePolicy));

                Assert.Throws<InvalidOperationException>(() => core.GetPolicy(SelfEnrollmentKey).Write(new[] { CredentialTypes.Password }));
                Assert.False(core.TrySetPolicyValue(SelfEnrollmentKey, new[] { CredentialTypes.Password }));
            }
        }

        [Fact]
        public void GroupPolicyValueWinsAndTakesEditRightsAway()
        {
            var store = Fresh();
            new DPApiCore().Dispose();
            SetGroupPolicy(store, "NetworkSupport", 4, "0");
            using (var core = new DPApiCore())
            {
                var policy = core.GetPolicy(NetworkSupportKey);
                Assert.Equal(false, policy.Read(PolicySource.EffectivePolicy));
                Assert.False(policy.EditRights.HasFlag(PolicyEditRights.CanEditByAdmin));
                Assert.Throws<InvalidOperationException>(() => policy.Write(true));
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => core.GetPolicy("00000000-0000-0000-0000-000000000000"));
            }
        }

        [Fact]
        public void NaggingPeriodTakesOnlyFutureDates()
        {
            Fresh();
            using (var core = new DPApiCore())
            {
                var policy = core.GetPolicy(LogonAdminNaggingPeriodKey);
                Assert.Null(policy.Read(PolicySource.EffectivePolicy));
                Assert.Throws<ArgumentException>(() => policy.Write(DateTime.Today));
                policy.Write(DateTime.Today.AddDays(3).AddHours(5));
                Assert.Equal(DateTime.Today.AddDays(3), policy.Read(PolicySource.EffectivePolicy));
            }
        }

        [Fact]
        public void UserInfoAndEnrolledCredentials()
        {
            Fresh();
            var name = NewUserName();
            using (var core = new DPApiCore())
            using (var operation = core.CreateUser(name, Secure(Password)))
            {
                Assert.Equal(CredentialTypes.Password, operation.EnrolledCredentials);
                Assert.Contains(core.GetEnrolledUsers(), p => p.GetFullSamName() == name.GetFullSamName());
                Assert.Equal(new[] { CredentialTypes.Password }, core.GetUserLogOnPolicy(name));
                Assert.Equal(new[] { CredentialTypes.Password }, core.GetUserSessionPolicy(name));
                Assert.False(core.IsPasswordRandomized(name));
                Assert.True(core.IsServerAvailable(name));
                Assert.StartsWith("S-1-5-21-", core.TranslateName(name.GetFullSamName(), UserNameType.DomainSamName, UserNameType.Sid));
                Assert.Equal(string.Empty, core.TranslateName("VM\\nobody", UserNameType.DomainSamName, UserNameType.Sid));
            }
        }

        [Fact]
        public void PasswordIsAuthenticatedOnlyWhenRight()
        {
            Fresh();
            using (var core = new DPApiCore())
            using (var operation = core.CreateUser(NewUserName(), Secure(Password)))
            {
                Assert.Throws<COMException>(() => core.AuthenticatePassword(operation, Secure("Wrong1234")));
                Assert.Equal(CredentialTypes.None, operation.VerifiedCredentials);

                CredentialTypes verified = CredentialTypes.None;
                operation.VerifiedCredentialsChanged += (s, e) => verified = e.CredentialType;
                core.AuthenticatePassword(operation, Secure(Password));
                Assert.Equal(CredentialTypes.Password, verified);
                Assert.Equal(CredentialTypes.Password, operation.VerifiedCredentials);
                Assert.Throws<ArgumentNullException>(() => core.AuthenticatePassword(operation, null));
            }
        }

        [Fact]
        public void SecretIsWrittenReadTestedAndDeleted()
        {
            Fresh();
            var name = NewUserName();
            using (var core = new DPApiCore())
            using (var operation = core.CreateUser(name, Secure(Password)))
            {
                Assert.False(core.IsSecretExisted(operation, "vault"));
                core.SetSecret(operation, "vault", "kept value");
                Assert.True(core.IsSecretExisted(operation, "vault"));
                Assert.Equal("kept value", core.GetSecret(operation, "vault"));
                core.DeleteSecret(operation, "vault");
                Assert.False(core.IsSecretExisted(operation, "vault"));
                Assert.Throws<FileNotFoundException>(() => core.GetSecret(operation, "vault"));
                Assert.Throws<ArgumentException>(() => core.SetSecret(operation, "vault", " "));
            }
        }

        [Fact]
        public void AuthenticationDomainIsSwitchedOnAndOff()
        {
            Fresh();
            using (var core = new DPApiCore())
            {
                var domains = core.GetAuthenticationDomains();
                Assert.Equal(new[] { AuthenticationDomains.OperationSystem, AuthenticationDomains.FVE, AuthenticationDomains.BIOS }, domains.Select(p => p.AuthenticationDomain).ToArray());
                var fve = domains.Single(p => p.AuthenticationDomain == AuthenticationDomains.FVE);
                Assert.False(fve.IsEnabled);
                fve.IsEnabled = true;
                core.SetAuthenticationDomains(domains);
                Assert.True(core.GetAuthenticationDomains().Single(p => p.AuthenticationDomain == AuthenticationDomains.FVE).IsEnabled);
                fve.IsEnabled = false;
                core.SetAuthenticationDomains(domains);
                Assert.False(core.GetAuthenticationDomains().Single(p => p.AuthenticationDomain == AuthenticationDomains.FVE).IsEnabled);

                var bios = domains.Single(p => p.AuthenticationDomain == AuthenticationDomains.BIOS);
                Assert.True(bios.IsReadOnly);
                bios.IsEnabled = true;
                core.SetAuthenticationDomains(domains);
                Assert.False(core.GetAuthenticationDomains().Single(p => p.AuthenticationDomain == AuthenticationDomains.BIOS).IsEnabled);
            }
        }

        [Fact]
        public void UserAndCredentialAreCreatedAndDeleted()
        {
            Fresh();
            var name = NewUserName();
            using (var core = new DPApiCore())
            {
                Assert.Throws<COMException>(() => core.CreateUser(NewUserName(), Secure("short")));
                using (var operation = core.CreateUser(name, Secure(Password)))
                {
                    Assert.Throws<COMException>(() => core.CreateUser(name, Secure(Password)));
                    core.DeleteCredential(operation, CredentialTypes.Password);
                    Assert.Equal(CredentialTypes.None, operation.EnrolledCredentials);
                    Assert.Throws<COMException>(() => core.DeleteCredential(operation, CredentialTypes.Password));
                }
                core.DeleteUser(name);
                Assert.DoesNotContain(core.GetEnrolledUsers(), p => p.GetFullSamName() == name.GetFullSamName());
            }
        }

        [Fact]
        public void OnlyOneCoreLivesAtATime()
        {
            Fresh();
            using (new DPApiCore())
                Assert.Throws<InvalidOperationException>(() => new DPApiCore());
            new DPApiCore().Dispose();
        }

        [Fact]
        public void OperationsOfOneUserShareEnrolledCredentials()
        {
            Fresh();
            var name = NewUserName();
            using (var core = new DPApiCore())
            using (var first = core.CreateUser(name, Secure(Password)))
            using (var second = new UserOperationFactory().Create(name))
            {
                var changed = CredentialTypes.Password;
                second.EnrolledCredentialsChanged += (s, e) => changed = e.CredentialType;
                core.DeleteCredential(first, CredentialTypes.Password);
                Assert.Equal(CredentialTypes.None, second.EnrolledCredentials);
                Assert.Equal(CredentialTypes.None, changed);
                Assert.Throws<ArgumentException>(() => core.AuthenticatePassword(first, Secure(new string('x', 256))));
            }
        }

        [Fact]
        public void CredentialCombinationsSplitIntoSingleFlags()
        {
            Assert.Equal(new[] { CredentialTypes.Password, CredentialTypes.Fingerprint, CredentialTypes.Face }, (CredentialTypes.Face | CredentialTypes.Password | CredentialTypes.Fingerprint).ToArray());
            Assert.Empty(CredentialTypes.None.ToArray());
            Assert.True(CredentialTypes.Fingerprint.IsPrimary());
            Assert.False(CredentialTypes.Password.IsPrimary());
            Assert.False((CredentialTypes.Fingerprint | CredentialTypes.Password).IsPrimary());
        }
    }
}
