using System;
using System.Runtime.InteropServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.InteropCore
{
    /// <summary>
    /// IntelApiCore and IntelUserOperationFactory as the console's start puts them in DPEnvironment.
    /// </summary>
    [Collection("DPApiCore")]
    public class IntelApiCoreTests : IDisposable
    {
        private const string LogonUserPolicyKey = "56E81269-9504-412E-ABE5-71A1CA576EE4";
        private const string SessionUserPolicyKey = "559FCB1B-5483-42BF-9B70-2664C3AAA858";
        private readonly string store = Fresh();

        public IntelApiCoreTests()
        {
            new DPApiCore().Dispose();
        }

        public void Dispose()
        {
            DPEnvironment.DPApiCore?.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        private IDPApiCore Start()
        {
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            return DPEnvironment.DPApiCore;
        }

        [Fact]
        public void LogonSessionAndVpnPoliciesComeFromTheAgent()
        {
            SetGroupPolicy(store, "VpnPolicyUser", 11, "1,64");
            var core = Start();
            var name = NewUserName();
            using (var operation = (IIntelUserOperation)core.CreateUser(name, Secure(Password)))
            {
                core.GetPolicy(LogonUserPolicyKey).Write(new[] { CredentialTypes.Password | CredentialTypes.Fingerprint, CredentialTypes.SmartCard });
                core.GetPolicy(SessionUserPolicyKey).Write(new[] { CredentialTypes.Face });

                Assert.Equal(new[] { CredentialTypes.Password | CredentialTypes.Fingerprint, CredentialTypes.SmartCard }, core.GetUserLogOnPolicy(name));
                Assert.Equal(new[] { CredentialTypes.Face }, core.GetUserSessionPolicy(name));
                Assert.Equal(new[] { CredentialTypes.Password, CredentialTypes.Face }, operation.GetUserVpnPolicy());
                Assert.Empty(((IntelApiCore)core).GetUserVpnPolicy(UserName.Parse("VM\\nobody")));
                Assert.Throws<COMException>(() => core.GetUserLogOnPolicy(UserName.Parse("VM\\nobody")));
            }
        }

        [Fact]
        public void PasswordIsAuthenticatedThroughTheProvider()
        {
            var core = Start();
            using (var operation = core.CreateUser(NewUserName(), Secure(Password)))
            {
                Assert.Throws<COMException>(() => core.AuthenticatePassword(operation, Secure("Wrong1234")));
                Assert.Equal(CredentialTypes.None, operation.VerifiedCredentials);
                core.AuthenticatePassword(operation, Secure(Password));
                Assert.Equal(CredentialTypes.Password, operation.VerifiedCredentials);
            }
        }

        [Fact]
        public void FactoryOperationKnowsItsCredentialsAndWhomItMayEnroll()
        {
            var core = Start();
            var name = NewUserName();
            var other = NewUserName();
            core.CreateUser(name, Secure(Password)).Dispose();
            core.CreateUser(other, Secure(Password)).Dispose();
            using (var operation = DPEnvironment.UserOperationFactory.Create(name))
            {
                Assert.IsAssignableFrom<IIntelUserOperationCore>(operation);
                Assert.Equal(CredentialTypes.Password, operation.EnrolledCredentials);
                Assert.Equal(CredentialTypes.None, operation.VerifiedCredentials);
                Assert.False(operation.CanEnroll(name));

                operation.AuthenticatePassword(Secure(Password));
                Assert.Equal(CredentialTypes.Password, operation.VerifiedCredentials);
                Assert.True(operation.CanEnroll(name));
                Assert.False(operation.CanEnroll(other));
                Assert.Equal(new[] { CredentialTypes.Password }, operation.GetLogOnPolicy());

                using (var byHandle = DPEnvironment.UserOperationFactory.Create(((IUserOperationCore)operation).OperationHandle))
                {
                    Assert.Equal(name.GetFullSamName(), byHandle.UserName.GetFullSamName());
                    Assert.Equal(CredentialTypes.Password, byHandle.VerifiedCredentials);
                }
            }

            var unknown = Assert.Throws<COMException>(() => DPEnvironment.UserOperationFactory.Create(UserName.Parse("VM\\nobody")));
            Assert.Equal(unchecked((int)0x80070525), unknown.ErrorCode);
            Assert.Throws<ArgumentException>(() => DPEnvironment.UserOperationFactory.Create(0u));
        }

        [Fact]
        public void DeletedCredentialIsNoLongerEnrolled()
        {
            var core = Start();
            var name = NewUserName();
            using (var operation = core.CreateUser(name, Secure(Password)))
            {
                core.DeleteCredential(operation, CredentialTypes.Password);
                Assert.Equal(CredentialTypes.None, operation.EnrolledCredentials);
                Assert.Throws<COMException>(() => core.DeleteCredential(operation, CredentialTypes.VirtualCard));
                var unenrolled = Assert.Throws<COMException>(() => DPEnvironment.UserOperationFactory.Create(name));
                Assert.Equal(unchecked((int)0x80070525), unenrolled.ErrorCode);
            }
        }
    }
}
