using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Autofac;
using Caliburn.Micro;
using Microsoft.Win32;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Management;
using PolicyCompiler;
using Security.Tests.Pin;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Management
{
    /// <summary>
    /// The management plug-in (037): the policy savers, the agent engine's policy and the policy
    /// notifiers, over the DPFPApi and agent engine stand-ins.
    /// </summary>
    [Collection("DPApiCore")]
    public class ManagementTests : IDisposable
    {
        private const string LogonUserPolicyKey = "56E81269-9504-412E-ABE5-71A1CA576EE4";
        private const string RecoveryAllowedKey = "EB6EF132-E01C-40C0-95D0-88854ABA26A9";
        private const string PolicyRecordKey = @"SOFTWARE\NorteNor\Policies\Intel\IntelAuthenticate";
        private readonly DPApiCore core;

        public ManagementTests()
        {
            // The engine's policy counts as installed (a local setting), so the savers work on the
            // engine's own handle.
            System.IO.File.AppendAllText(Fresh(), "G\t" + Hex("MfaPolicyInstalled") + "\t1\t4\t" + Hex("1") + "\n");
            core = new DPApiCore();
            DPEnvironment.DPApiCore = core;
            PolicyRegistrationExtension.RegisterManagementPolicy(core);
        }

        public void Dispose()
        {
            SynoVex.IsIntelAuthenticateEnabled = false;
            DPEnvironment.DPApiCore = null;
            core.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NorteNor\Policies", false);
        }

        [Fact]
        public void PolicySaverSavesStagedPoliciesAndRefusesOtherKeys()
        {
            var saver = new PolicySaver();
            saver.SetPolicy(LogonUserPolicyKey, new[] { (ulong)(CredentialTypes.Password | CredentialTypes.Fingerprint), (ulong)CredentialTypes.SmartCard });
            saver.SetAllowRecoveryQuestions(false);
            Assert.Equal(new CredentialTypes[0], core.GetPolicyValue(LogonUserPolicyKey, new CredentialTypes[0]).Where(p => p == CredentialTypes.SmartCard));
            saver.Save();
            Assert.Equal(new[] { CredentialTypes.Password | CredentialTypes.Fingerprint, CredentialTypes.SmartCard }, core.GetPolicyValue(LogonUserPolicyKey, new CredentialTypes[0]));
            Assert.False(core.GetPolicyValue(RecoveryAllowedKey, true));

            saver.Delete(RecoveryAllowedKey);
            saver.Save();
            Assert.True(core.GetPolicyValue(RecoveryAllowedKey, false));

            Assert.Throws<ArgumentOutOfRangeException>(() => saver.SetPolicy("VPNLogin", new ulong[0]));
            Assert.Throws<NotSupportedException>(() => saver.SetSavingOptions(true));
        }

        [Fact]
        public void MfaPolicySaverHandsTheEngineASignedPolicyOfFactorNamesAndResetUndoesIt()
        {
            using (new AgentEngine(AgentEngine.Library))
            using (var certificate = StoreSigningCertificate())
            {
                var saver = new MfaPolicySaver();
                saver.SetAllowRecoveryQuestions(true);
                saver.SetPolicy(LogonUserPolicyKey, new[] { (ulong)(CredentialTypes.Password | CredentialTypes.Fingerprint), (ulong)CredentialTypes.Face });
                saver.SetPolicy("SessLogin", null);
                saver.SetSavingOptions(true);
                saver.Save();

                var record = Registry.LocalMachine.OpenSubKey(PolicyRecordKey);
                Assert.Equal(1, record.GetValue("IAV"));
                var policy = new Policy();
                policy.ImportFromPol(SignPolicy.ParseSignedPolicy((byte[])record.GetValue("IA")).ToArray());
                var factorSets = policy.Model.Definitions.ActionDefinitions.ToDictionary(p => p.Name, p => policy.Model.Declarations.PolicyInstances.Single(i => i.PolicyId == p.Id)
                    .FactorSets.Select(s => string.Join("+", s.FactorInstances.Select(f => f.DeclarationName))).ToArray());
                // No secure reader here: the fingerprint is the plain factor; recovery comes last.
                Assert.Equal(new[] { "DP_Password+DP_Fingerprint", "Face", "DP_SpareKey" }, factorSets["OSLogin"]);
                Assert.Equal(10, factorSets["SessLogin"].Length);
                Assert.Equal(certificate.Thumbprint, BitConverter.ToString((byte[])record.GetValue("IATP")).Replace("-", ""));

                // A save without policies only resets, and only when asked to.
                Assert.Throws<InvalidOperationException>(() => saver.Save());
                saver.SetSavingOptions(true);
                saver.Save();
                Assert.Null(Registry.LocalMachine.OpenSubKey(PolicyRecordKey).GetValue("IA"));
                Assert.False(new RenvaRa.AuthEngine().CheckPolicyIsInstalled());
            }
        }

        [Fact]
        public void MyPoliciesTileWarnsOfTheUncompletedLogonAndSessionPolicies()
        {
            var user = core.CreateUser(NewUserName(), Secure(Password));
            core.SetPolicyValue(LogonUserPolicyKey, new[] { CredentialTypes.Password });
            core.SetPolicyValue("559FCB1B-5483-42BF-9B70-2664C3AAA858", new[] { CredentialTypes.Fingerprint, CredentialTypes.SmartCard });
            var notifications = new NotificationList();
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ManagementModule("console"));
            builder.RegisterInstance(new Context { UserOperation = user }).As<IApplicationContext>();
            builder.RegisterInstance(notifications).As<INotificationManager>();
            builder.RegisterType<NavigationManager>().As<INavigationManager>();
            using (var container = builder.Build())
            {
                var tile = (SettingsTileViewModel)container.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>()
                    .Single(p => p.Metadata.Id == "E017A1B3-8A49-443E-A22A-D63F5B2A96CF").Value;
                ((IActivate)tile).Activate();
                SpinWait.SpinUntil(() => tile.Notification != null, 5000);
                Assert.Equal(NorteNor.OBVIZA.Management.Properties.Resources.MyPolicy_Notification_UncompletedSessionPolicy, ((TriangleNotificationViewModel)tile.Notification).Message);
                Assert.Single(notifications.Notifications);
            }
        }

        [Fact]
        public void PolicyValidatorCountsAnEnrolledCredentialOfThePolicyButNotSwipe()
        {
            var validator = typeof(MfaPolicy).Assembly.GetType("NorteNor.OBVIZA.Management.PolicyValidator").GetMethod("HasUncompletedPolicy");
            using (var user = core.CreateUser(NewUserName(), Secure(Password)))
            {
                Func<CredentialTypes[], bool> uncompleted = policy => (bool)validator.Invoke(null, new object[] { user, policy });
                Assert.False(uncompleted(new[] { CredentialTypes.Fingerprint, CredentialTypes.Password }));
                Assert.True(uncompleted(new[] { CredentialTypes.Fingerprint, CredentialTypes.Swipe }));
                Assert.False(uncompleted(new CredentialTypes[0]));
            }
        }

        [Fact]
        public void ResetBypassCountersZeroesEveryUsersCounter()
        {
            const string tiles = @"SOFTWARE\NorteNor\Applications\Logon\UserTiles";
            using (var key = Registry.LocalMachine.CreateSubKey(tiles + @"\S-1-5-21-1"))
                key.SetValue("BypassCounter", 3);
            try
            {
                ((IResetElevatedManager)new ResetElevatedManager()).ResetBypassCounters();
                Assert.Equal(0, Registry.LocalMachine.OpenSubKey(tiles + @"\S-1-5-21-1").GetValue("BypassCounter"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NorteNor\Applications", false);
            }
        }

        private static string Hex(string text) => string.Concat(System.Text.Encoding.UTF8.GetBytes(text).Select(b => b.ToString("x2")));

        private class Context : IApplicationContext
        {
            public IUserOperation UserOperation { get; set; }
            public bool IsRebootRequired { get; set; }
            public void RebootRequired() => IsRebootRequired = true;
        }

        private class NotificationList : INotificationManager
        {
            public IList<NotificationData> Notifications { get; } = new ObservableCollection<NotificationData>();
        }

        /// <summary>
        /// MfaPolicy's own certificate builder stops on Mono (X509Certificate2.PrivateKey cannot be
        /// set); the certificate with its serial is put in the machine store beforehand, with a key.
        /// </summary>
        private static X509Certificate2 StoreSigningCertificate()
        {
            var key = new RSACryptoServiceProvider(2048, new CspParameters(24) { KeyContainerName = Guid.NewGuid().ToString(), Flags = CspProviderFlags.UseArchivableKey });
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 1, 0, 0, 0xCB, 0x7C, 0x7C, 0x1B, 0xCA, 0xF6, 0x14, 0x1B },
                IssuerName = "CN=Management Test",
                SubjectName = "CN=Management Test",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            var attributes = new System.Collections.Hashtable { { "1.2.840.113549.1.9.21", new System.Collections.ArrayList { new byte[] { 1, 0, 0, 0 } } } };
            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = "management" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)), attributes);
            pkcs12.AddPkcs8ShroudedKeyBag(key, attributes);
            var certificate = new X509Certificate2(pkcs12.GetBytes(), "management", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            // Mono's machine store finds a certificate's key in the machine key container named by its hash.
            using (var stored = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = certificate.Thumbprint, Flags = CspProviderFlags.UseMachineKeyStore }))
                stored.ImportParameters(key.ExportParameters(true));
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (var old in store.Certificates.Find(X509FindType.FindBySerialNumber, certificate.SerialNumber, false))
                    store.Remove(old);
                store.Add(certificate);
            }
            return certificate;
        }
    }
}
