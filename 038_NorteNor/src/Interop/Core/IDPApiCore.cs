using System;
using System.Collections.Generic;
using System.Security;

namespace NorteNor.Interop.Core
{
    /// <summary>
    /// The native authentication service as the modules and the console use it. DPApiCore talks
    /// to it directly; IntelApiCore (006) hands most calls on to a DPApiCore.
    /// </summary>
    public interface IDPApiCore : IDisposable
    {
        IUserOperation CurrentKioskUser { get; }
        bool IsKioskSession { get; }
        event EventHandler<KioskUserChangedEventArgs> KioskUserChanged;
        void SetKioskUser(IUserOperation userOperation);
        CredentialTypes[] GetUserLogOnPolicy(IUserName userName);
        CredentialTypes[] GetUserSessionPolicy(IUserName userName);
        bool IsServerAvailable(IUserName userName);
        IUserOperation AuthenticatePassword(IUserOperation userOperation, SecureString password);
        IUserOperation CreateUser(IUserName userName, SecureString password);
        void DeleteCredential(IUserOperation userOperation, CredentialTypes credentialType);
        void DeleteUser(IUserName userName);
        string TranslateName(string userName, UserNameType sourceType, UserNameType destinationType);
        bool IsPasswordRandomized(IUserName userName);
        void RegisterPolicy(string policyKey, IPolicy policy);
        IPolicy GetPolicy(string key);
        object GetAttribute(IUserName userName, string attributeName);
        void SetAttribute(IUserName userName, string attributeName, object value, IUserOperation userOperation);
        string GetSecret(IUserOperation userOperation, string secretName);
        void SetSecret(IUserOperation userOperation, string secretName, string value);
        bool IsSecretExisted(IUserOperation userOperation, string secretName);
        void DeleteSecret(IUserOperation userOperation, string secretName);
        IReadOnlyList<IUserName> GetEnrolledUsers();
        IReadOnlyList<IAuthenticationDomainInfo> GetAuthenticationDomains();
        void SetAuthenticationDomains(IEnumerable<IAuthenticationDomainInfo> domainInfo);
    }

    /// <summary>
    /// The process-wide core and user-operation factory. The console sets them at start; a value
    /// already set is kept.
    /// </summary>
    public static class DPEnvironment
    {
        public static IDPApiCore DPApiCore { get; set; }
        public static IUserOperationFactory UserOperationFactory { get; set; }

        private static readonly List<CredentialInfo> credentials = new List<CredentialInfo>();

        /// <summary>Modules register the credentials they bring; one entry per credential type.</summary>
        public static void RegisterCredential(CredentialInfo credential)
        {
            lock (credentials)
            {
                credentials.RemoveAll(p => p.CredentialType == credential.CredentialType);
                credentials.Add(credential);
            }
        }
    }

    public class CredentialInfo
    {
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsMultiValue { get; set; }
        public CredentialTypes CredentialType { get; set; }
    }

    public class KioskUserChangedEventArgs : EventArgs
    {
        public KioskUserChangedEventArgs(IUserOperation oldUserOperation, IUserOperation newUserOperation)
        {
            OldUserOperation = oldUserOperation;
            NewUserOperation = newUserOperation;
        }

        public IUserOperation OldUserOperation { get; }
        public IUserOperation NewUserOperation { get; }
    }

    public interface IAuthenticationDomainInfo
    {
        AuthenticationDomains AuthenticationDomain { get; }
        bool IsEnabled { get; set; }
        bool IsReadOnly { get; }
    }

    public enum AuthenticationDomains
    {
        OperationSystem,
        Windows = OperationSystem,
        FVE,
        BIOS,
        PreBoot = BIOS,
        OneStepLogon
    }
}
