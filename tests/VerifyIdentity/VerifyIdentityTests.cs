using System;
using System.Linq;
using System.Reflection;
using LanmeRel;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA.Authentication;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.VerifyIdentity
{
    /// <summary>
    /// The verify-identity COM server (025). Its calls stop under Mono before the dialog (Mono's
    /// WindowsBase lacks the Dispatcher.Invoke that runs them), so the policy rules that the dialog
    /// is handed are checked on their own.
    /// </summary>
    [Collection("DPApiCore")]
    public class VerifyIdentityTests : IDisposable
    {
        private readonly string store = Fresh();
        private readonly IUserOperation operation;

        public VerifyIdentityTests()
        {
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            operation = DPEnvironment.DPApiCore.CreateUser(NewUserName(), Secure(Password));
        }

        public void Dispose()
        {
            operation.Dispose();
            DPEnvironment.DPApiCore?.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        [Fact]
        public void TheAgentsDynamicPolicyOverridesTheOperationsPolicyAndIdentificationKeepsTheDefault()
        {
            var wrapperType = typeof(NorteNor.OBVIZA.Authentication.Com.VerifyIdentity).GetNestedType("VerifyIdentityWrapper", BindingFlags.NonPublic);
            var wrapper = Activator.CreateInstance(wrapperType);
            Func<string, object[], CredentialTypes[]> policy = (name, args) => (CredentialTypes[])wrapperType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wrapper, args);

            Assert.Equal(operation.AuthenticationPolicy, policy("GetPolicyForAuthenticate", new object[] { operation }));
            Assert.Equal(AuthenticationConfiguration.DefaultIdentificationPolicy, policy("GetPolicyForIdentify", new object[0]));

            var dynamicPolicy = new DynamicPolicyImpl();
            ((IDynamicPolicyConfig)dynamicPolicy).SetAdditionalPolicy((ulong)CredentialTypes.Face);
            wrapperType.GetProperty("DynamicPolicy").SetValue(wrapper, dynamicPolicy);
            Assert.Equal(operation.GetLogOnPolicy().Select(p => p | CredentialTypes.Face).ToArray(), policy("GetPolicyForAuthenticate", new object[] { operation }));
            Assert.Equal(AuthenticationConfiguration.DefaultIdentificationPolicy, policy("GetPolicyForIdentify", new object[0]));
        }
    }
}
