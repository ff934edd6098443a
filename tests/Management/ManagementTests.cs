using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        // 032 reads the engine's path once, so it is in place before any test touches the engine.
        private readonly AgentEngine engine = new AgentEngine(AgentEngine.Library);

        public ManagementTests()
        {
            // A policy is installed in the engine, so the savers work on the engine's own handle.
            var store = Fresh();
            new DPApiCore().Dispose();
            InstallEnginePolicy();
            core = new DPApiCore();
            DPEnvironment.DPApiCore = core;
            PolicyRegistrationExtension.RegisterManagementPolicy(core);
        }

        public void Dispose()
        {
            SynoVex.IsIntelAuthenticateEnabled = false;
            DPEnvironment.DPApiCore = null;
            core.Dispose();
            engine.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(PolicyRecordKey, false);
        }

        [Fact]
        public void PolicySaverSavesStagedPoliciesAndRefusesOtherKeys()
        {
            var saver = new PolicySaver();
            saver.SetPolicy(LogonUserPolicyKey, new[] { (ulong)(CredentialTypes.Password | CredentialTypes.Fingerprint), (ulong)CredentialTypes.SmartCard });
            saver.SetAllowRecoveryQuestions(false);
            // Staged only: nothing is written before Save.
            Assert.DoesNotContain(CredentialTypes.SmartCard, core.GetPolicyValue(LogonUserPolicyKey, new CredentialTypes[0]));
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
        public void MfaPolicySaverNamesTheEngineFactorsAndTheTemplateCompilesThem()
        {
            var toFactors = typeof(MfaPolicySaver).GetMethod("ToFactorPolicy", BindingFlags.NonPublic | BindingFlags.Static);
            var factors = (string[][])toFactors.Invoke(null, new object[] { new[] { (ulong)(CredentialTypes.Password | CredentialTypes.Fingerprint), (ulong)CredentialTypes.Kba } });
            // No secure reader here: the fingerprint is the plain factor.
            Assert.Equal(new[] { "DP_Password+DP_Fingerprint", "DP_SpareKey" }, factors.Select(p => string.Join("+", p)));

            var generate = typeof(MfaPolicy).GetMethod("GenerateXmlPolicy", BindingFlags.NonPublic | BindingFlags.Static);
            var xml = (string)generate.Invoke(null, new object[] { new Dictionary<string, string[][]> { ["OSLogin"] = factors, ["VPNLogin"] = new string[0][], ["SessLogin"] = new[] { new[] { "Face" } } }, 7 });
            var policy = new Policy();
            policy.ImportXml(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
            var compiled = new Policy();
            compiled.ImportFromPol(policy.ExportToPol());
            Assert.Equal(7, compiled.Model.PolicyVersion);
            // A policy without factor sets takes no OID.
            Assert.Equal(new[] { "OSLogin:1.2.840.113741.5.6.7.8.1", "SessLogin:1.2.840.113741.5.6.7.8.2" }, compiled.Model.Definitions.ActionDefinitions.Select(p => p.Name + ":" + p.Id));
            Assert.Equal("DP_Fingerprint", compiled.Model.Declarations.PolicyInstances[0].FactorSets[0].FactorInstances[1].DeclarationName);
        }

        [Fact]
        public void MfaPolicyResetUndoesTheRecordAndASaveWithoutPoliciesMustAskForIt()
        {
            using (var record = Registry.LocalMachine.CreateSubKey(PolicyRecordKey))
                record.SetValue("IAV", 4);
            var saver = new MfaPolicySaver();
            Assert.Throws<InvalidOperationException>(() => saver.Save());
            Assert.True(new RenvaRa.AuthEngine().CheckPolicyIsInstalled());

            saver.SetSavingOptions(true);
            saver.Save();
            Assert.Null(Registry.LocalMachine.OpenSubKey(PolicyRecordKey).GetValue("IAV"));
            Assert.False(new RenvaRa.AuthEngine().CheckPolicyIsInstalled());

            // Without an installed policy the engine has no handle: one is opened and closed.
            saver.SetSavingOptions(true);
            saver.Save();
        }

        [Fact]
        public void MyPoliciesTileWarnsOfTheUncompletedLogonAndSessionPolicies()
        {
            var user = core.CreateUser(NewUserName(), Secure(Password));
            core.SetPolicyValue(LogonUserPolicyKey, new[] { CredentialTypes.Password });
            core.SetPolicyValue("559FCB1B-5483-42BF-9B70-2664C3AAA858", new[] { CredentialTypes.Fingerprint, CredentialTypes.SmartCard });
            var notifications = new NorteNor.OBVIZA.Console.NotificationManager();
            using (var container = Console(notifications, user))
            {
                var tile = Tile(container, "E017A1B3-8A49-443E-A22A-D63F5B2A96CF");
                ((IActivate)tile).Activate();
                SpinWait.SpinUntil(() => tile.Notification != null, 5000);
                Assert.Equal(NorteNor.OBVIZA.Management.Properties.Resources.MyPolicy_Notification_UncompletedSessionPolicy, ((TriangleNotificationViewModel)tile.Notification).Message);
                Assert.Single(notifications.Notifications);
            }
        }

        [Fact]
        public void UsersTileWarnsWhileAnEnrolledUserLacksTheLogonPolicy()
        {
            core.CreateUser(NewUserName(), Secure(Password)).Dispose();
            core.SetPolicyValue(LogonUserPolicyKey, new[] { CredentialTypes.Fingerprint });
            using (var container = Console(new NorteNor.OBVIZA.Console.NotificationManager()))
            {
                // Users unknown to the machine are no administrators: the user policies tile checks them.
                var tile = Tile(container, "176BB069-87D2-4874-A557-E735E5AE8B21");
                ((IActivate)tile).Activate();
                SpinWait.SpinUntil(() => tile.Notification != null, 5000);
                Assert.Equal(NorteNor.OBVIZA.Management.Properties.Resources.PolicyEditor_Notification_UncompletedLogonPolicy, ((TriangleNotificationViewModel)tile.Notification).Message);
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
        public void PolicyValidatorDoesNotCountAnEmptyEntryAsEnrolled()
        {
            var validator = typeof(MfaPolicy).Assembly.GetType("NorteNor.OBVIZA.Management.PolicyValidator").GetMethod("HasUncompletedPolicy");
            using (var user = core.CreateUser(NewUserName(), Secure(Password)))
            {
                Assert.True((bool)validator.Invoke(null, new object[] { user, new[] { CredentialTypes.Fingerprint, CredentialTypes.None } }));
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
                Registry.LocalMachine.DeleteSubKeyTree(tiles + @"\S-1-5-21-1", false);
            }
        }

        /// <summary>The management module loaded as the console loads it, with the services it takes.</summary>
        private IContainer Console(INotificationManager notifications, IUserOperation user = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ManagementModule("console"));
            builder.RegisterInstance(new NorteNor.OBVIZA.Console.ApplicationContext { UserOperation = user }).As<IApplicationContext>();
            builder.RegisterInstance(notifications).As<INotificationManager>();
            builder.RegisterInstance(core).As<IDPApiCore>();
            builder.RegisterType<UserOperationFactory>().As<IUserOperationFactory>();
            builder.RegisterType<NavigationManager>().As<INavigationManager>();
            return builder.Build();
        }

        private static SettingsTileViewModel Tile(IContainer container, string id)
        {
            return (SettingsTileViewModel)container.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>().Single(p => p.Metadata.Id == id).Value;
        }
    }
}
