using System;
using System.Collections.Generic;
using System.Security;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Face;
using Xunit;
using Resources = NorteNor.OBVIZA.Properties.Resources;

namespace Security.Tests
{
    /// <summary>
    /// The jobs that read the signed-in user's policies: a credential's home tile warns while the
    /// logon policy needs the credential and is not complete; the current-user guard asks for the
    /// session policy unless one of its entries is verified.
    /// </summary>
    [Collection("DPApiCore")]
    public class CredentialNotifierTests : IDisposable
    {
        private readonly PolicyCore core = new PolicyCore();

        public CredentialNotifierTests()
        {
            DPEnvironment.DPApiCore = core;
        }

        public void Dispose()
        {
            DPEnvironment.DPApiCore = null;
        }

        [Fact]
        public void TileWarnsUntilTheLogonPolicyThatNeedsTheCredentialIsComplete()
        {
            var user = new FrameworkTests.UserOperation { EnrolledCredentials = CredentialTypes.Password };
            var context = new NorteNor.OBVIZA.Console.ApplicationContext { UserOperation = user };
            var notifications = new NorteNor.OBVIZA.Console.NotificationManager();
            var warnings = new CounterWarningViewModel(notifications);
            var tile = new HomeTileViewModel(null);
            new FaceNotifier(context, notifications).RefreshWith(tile);

            core.LogOnPolicy = new[] { CredentialTypes.Password | CredentialTypes.Face };
            ((IActivate)tile).Activate();
            Assert.Equal(Resources.Notification_UncompletedLogonPolicy, ((TriangleNotificationViewModel)tile.Notification).Message);
            Assert.Equal(1, warnings.Count);

            ((IDeactivate)tile).Deactivate(false);
            user.EnrolledCredentials |= CredentialTypes.Face;
            ((IActivate)tile).Activate();
            Assert.Null(tile.Notification);
            Assert.Equal(0, warnings.Count);

            ((IDeactivate)tile).Deactivate(false);
            user.EnrolledCredentials = CredentialTypes.Password;
            core.LogOnPolicy = new[] { CredentialTypes.Password };
            ((IActivate)tile).Activate();
            Assert.Null(tile.Notification);
        }

        [Fact]
        public async System.Threading.Tasks.Task CurrentUserGuardAsksForTheSessionPolicyUnlessItIsVerified()
        {
            var user = new FrameworkTests.UserOperation { EnrolledCredentials = CredentialTypes.Password | CredentialTypes.Pin };
            var authentication = new FrameworkTests.AuthenticationManager();
            var guard = new CurrentUserAuthenticationGuard(new NorteNor.OBVIZA.Console.ApplicationContext { UserOperation = user }, authentication);
            guard.Configure(true);
            core.SessionPolicy = new[] { CredentialTypes.Pin, CredentialTypes.Password | CredentialTypes.Fingerprint };

            Assert.False(await guard.NavigateToAsync(new NavigationArgs()));
            Assert.Equal(Resources.CurrentUserAuthenticationGuard_Text_Title, authentication.Options.Title);

            authentication.Result = true;
            Assert.True(await guard.NavigateToAsync(new NavigationArgs()));

            authentication.Result = false;
            user.VerifiedCredentials = CredentialTypes.Pin;
            Assert.True(await guard.NavigateToAsync(new NavigationArgs()));
        }

        /// <summary>Answers the policy reads; nothing else is called.</summary>
        private class PolicyCore : IDPApiCore
        {
            public CredentialTypes[] LogOnPolicy { get; set; } = new CredentialTypes[0];
            public CredentialTypes[] GetUserLogOnPolicy(IUserName userName) => LogOnPolicy;
            public CredentialTypes[] SessionPolicy { get; set; } = new CredentialTypes[0];
            public CredentialTypes[] GetUserSessionPolicy(IUserName userName) => SessionPolicy;
            public IUserOperation CurrentKioskUser => throw new NotSupportedException();
            public bool IsKioskSession => throw new NotSupportedException();
            public event EventHandler<KioskUserChangedEventArgs> KioskUserChanged;
            public void SetKioskUser(IUserOperation userOperation) => throw new NotSupportedException();
            public bool IsServerAvailable(IUserName userName) => throw new NotSupportedException();
            public IUserOperation AuthenticatePassword(IUserOperation userOperation, SecureString password) => throw new NotSupportedException();
            public IUserOperation CreateUser(IUserName userName, SecureString password) => throw new NotSupportedException();
            public void DeleteCredential(IUserOperation userOperation, CredentialTypes credentialType) => throw new NotSupportedException();
            public void DeleteUser(IUserName userName) => throw new NotSupportedException();
            public string TranslateName(string userName, UserNameType sourceType, UserNameType destinationType) => throw new NotSupportedException();
            public bool IsPasswordRandomized(IUserName userName) => throw new NotSupportedException();
            public void RegisterPolicy(string policyKey, IPolicy policy) => throw new NotSupportedException();
            public IPolicy GetPolicy(string key) => throw new NotSupportedException();
            public object GetAttribute(IUserName userName, string attributeName) => throw new NotSupportedException();
            public void SetAttribute(IUserName userName, string attributeName, object value, IUserOperation userOperation) => throw new NotSupportedException();
            public string GetSecret(IUserOperation userOperation, string secretName) => throw new NotSupportedException();
            public void SetSecret(IUserOperation userOperation, string secretName, string value) => throw new NotSupportedException();
            public bool IsSecretExisted(IUserOperation userOperation, string secretName) => throw new NotSupportedException();
            public void DeleteSecret(IUserOperation userOperation, string secretName) => throw new NotSupportedException();
            public IReadOnlyList<IUserName> GetEnrolledUsers() => throw new NotSupportedException();
            public IReadOnlyList<IAuthenticationDomainInfo> GetAuthenticationDomains() => throw new NotSupportedException();
            public void SetAuthenticationDomains(IEnumerable<IAuthenticationDomainInfo> domainInfo) => throw new NotSupportedException();
            public void Dispose() { }
        }
    }
}
