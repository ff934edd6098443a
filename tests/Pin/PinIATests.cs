using System;
using System.Linq;
using System.Runtime.InteropServices;
using Autofac;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Pin;
using NorteNor.OBVIZA.Pin.IA;
using Xunit;
using Security.Tests.InteropCore;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Pin
{
    /// <summary>
    /// The PTD PIN of the agent engine (012) and how the PIN modules take turns on it.
    /// </summary>
    [Collection("Pin")]
    public class PinIATests : IDisposable
    {
        private readonly IDPApiCore core;

        public PinIATests()
        {
            Fresh();
            InstallEnginePolicy();
            core = DPEnvironment.DPApiCore = new DPApiCore();
        }

        public void Dispose()
        {
            SynoVex.IsIntelAuthenticateEnabled = false;
            ResetMfa(new IntPtr(1));
            core.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        [Fact]
        public void PtdPinIsEnrolledCheckedAndDeletedThroughTheEngineTheRegistryNames()
        {
            var provider = new IntelPinTokenProvider(core);
            using (new AgentEngine(AgentEngine.Library))
            using (var operation = core.CreateUser(NewUserName(), Secure(InteropStore.Password)))
            {
                Assert.False(provider.IsEnrolled(operation));
                provider.Enroll(operation);
                Assert.True(provider.IsEnrolled(operation));
                Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));
                // Enrolled twice: the engine's "already enrolled" error.
                Assert.Equal(unchecked((int)0xA0000037), Assert.ThrowsAny<Exception>(() => provider.Enroll(operation)).HResult);

                provider.Delete(operation);
                Assert.False(provider.IsEnrolled(operation));
                Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));
            }
        }

        /// <summary>
        /// The agent asks for the PTD PIN with its own prompt (answered as AGENT_PROMPT_USER says): a
        /// factor the user has not enrolled is refused unasked, an enrolled one only for its user.
        /// </summary>
        [Fact]
        public void AgentVerifiesAnEnrolledPtdPinOnlyWhenItsUserAnswers()
        {
            var provider = new IntelPinTokenProvider(core);
            using (new AgentEngine(AgentEngine.Library))
            using (var created = core.CreateUser(NewUserName(), Secure(InteropStore.Password)))
            using (var operation = (IIntelUserOperationCore)new IntelUserOperationFactory().Create(created))
            {
                void Authenticate(string answer)
                {
                    Environment.SetEnvironmentVariable("AGENT_PROMPT_USER", answer);
                    operation.SelectCredential(CredentialTypes.Pin);
                    provider.Authenticate(operation);
                }

                var verified = new System.Collections.Generic.List<CredentialTypes>();
                operation.VerifiedCredentialsChanged += (sender, e) => verified.Add(e.CredentialType);
                Authenticate(operation.UserName.GetFullSamName());
                Assert.Empty(verified);

                provider.Enroll(operation);
                Authenticate(@"VM\someone else");
                Assert.Empty(verified);
                Authenticate(operation.UserName.GetFullSamName());
                Assert.Equal(CredentialTypes.Pin, Assert.Single(verified));
                Assert.True(operation.VerifiedCredentials.HasFlag(CredentialTypes.Pin));
                Environment.SetEnvironmentVariable("AGENT_PROMPT_USER", null);
                // The engine keeps enrollments for the process, and the next store's first user has this SID.
                provider.Delete(operation);
            }
        }

        [Fact]
        public void WithoutTheEngineTheErrorSaysWhatIsMissing()
        {
            var provider = new IntelPinTokenProvider(core);
            using (var operation = core.CreateUser(NewUserName(), Secure(InteropStore.Password)))
            {
                using (new AgentEngine())
                    Assert.Equal("The install path of the MFA library is not in the registry", Assert.Throws<InvalidOperationException>(() => provider.Enroll(operation)).Message);
                using (new AgentEngine(AgentEngine.Library + ".missing"))
                    Assert.Equal("Could not find the MFA library", Assert.Throws<InvalidOperationException>(() => provider.IsEnrolled(operation)).Message);
                Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));
            }
        }

        /// <summary>
        /// 039 registers its pages only while the agent engine is off, 012 only while it is on.
        /// </summary>
        [Fact]
        public void PinModulesTakeTurnsOnTheAgentEngine()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new PinModule("securitySetup"));
            Assert.Empty(Ids(new PinIAModule("console")));
            Assert.NotEmpty(Ids(new PinModule("console")));
            SynoVex.IsIntelAuthenticateEnabled = true;
            Assert.Empty(Ids(new PinModule("console")));
            Assert.NotEmpty(Ids(new PinIAModule("console")));
            using (new AgentEngine())
                Assert.Empty(Ids(new PtdPinModule()));
        }

        private static string[] Ids(params Module[] modules)
        {
            var builder = new ContainerBuilder();
            foreach (var module in modules)
                builder.RegisterModule(module);
            using (var container = builder.Build())
            {
                return container.ComponentRegistry.Registrations
                    .Select(p => p.Metadata.TryGetValue(nameof(CredentialExtensionMetadata.Id), out var id) ? id as string : null)
                    .Where(p => p != null).ToArray();
            }
        }
    }
}
