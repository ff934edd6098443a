/*
 * Implements the API core on the RenvaRa authentication engine. It wraps a general DPApiCore,
 * which handles the policy registry, name translation, enrolled users, authentication domains and
 * kiosk events, and it answers the rest itself. For per-user credential policies it builds a fresh
 * AuthEngine on each call, passes a DOMAIN\SAM name, and converts the returned ulong values to
 * CredentialTypes. Passwords are checked by a password token provider that is initialized at
 * construction. Credential deletion routes each credential type to its own provider or to the COM
 * operation. Secret, attribute, user deletion and kiosk setting members throw
 * NotSupportedException, and a few queries return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using NorteNor.Interop.Core;
using NorteNor.Interop.Password;
using DPTokensVirtualCardLib;
using SyvaLor;

namespace NorteNor.Interop.OBVIZA
{
    /// <summary>
    /// Payload for the operation's StateChanged event; IsPolicyChanged carries the flag from the
    /// COM StateChangedEx callback.
    /// </summary>
    public class StateChangedArgs : EventArgs
    {
        public bool IsPolicyChanged { get; set; }
    }

    public class IntelApiCore : IDPApiCore
    {
        /// <summary>
        /// Read-only per-user policy whose value comes from a supplied delegate run against its own
        /// AuthEngine; Write and Delete always throw NotSupportedException.
        /// </summary>
        private class MfaDelegatePolicy : IPolicy
        {
            private readonly Func<RenvaRa.AuthEngine, object> read;
            private readonly object defaultValue;
            private readonly RenvaRa.AuthEngine authEngine;

            public PolicyEditRights EditRights { get; } = PolicyEditRights.SimpleInterface | PolicyEditRights.PerUser | PolicyEditRights.Cached;

            public MfaDelegatePolicy(string name, Func<RenvaRa.AuthEngine, object> read, object defaultValue)
            {
                Name = name;
                this.read = read;
                this.defaultValue = defaultValue;
                // One engine is created per policy instance and reused by every Read.
                this.authEngine = new RenvaRa.AuthEngine();
            }

            public object Read(PolicySource policySource)
            {
                // return string, int or uint value of the policy.  If the policy is not available or 
                // supported return the provided default value or null;
                try
                {
                    // A zero RawMfaHandle counts as no engine, so the delegate is skipped: with
                    // handle 0 and a default of 5, Read returns 5 without calling read.
                    return authEngine.RawMfaHandle != 0 ? read(authEngine) : defaultValue;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return defaultValue; // client throws COM exceptions when accessing policy without the agent software installed
                }
                catch (NotImplementedException)
                {
                    return defaultValue;
                }
            }
            public void Write(object value)
            {
                throw new NotSupportedException();
            }
            public void Delete()
            {
                throw new NotSupportedException();
            }
            public string Name { get; }
        }
        

        /// <summary>
        /// Inner core that receives every member this class forwards instead of implementing.
        /// </summary>
        private readonly IDPApiCore dpApiCore;
        private readonly IPasswordTokenProvider passwordToken;

        /// <summary>
        /// The provider is initialized before it is stored, so AuthenticatePassword only ever
        /// reaches an initialized one.
        /// </summary>
        public IntelApiCore()
        {
            dpApiCore = new DPApiCore();

            var passwordTokenProvider = new PasswordTokenProvider();
            passwordTokenProvider.Initialize();
            passwordToken = passwordTokenProvider;
        }

        public void Dispose()
        {
            dpApiCore.Dispose();
        }

        /// <summary>
        /// Reports the server as reachable for any user, null included, without contacting
        /// anything.
        /// </summary>
        public bool IsServerAvailable(IUserName userName)
        {
            return true;
        }

        public void RegisterPolicy(string policyKey, IPolicy policy)
        {
            dpApiCore.RegisterPolicy(policyKey, policy);
        }

        public IPolicy GetPolicy(string key)
        {
            return dpApiCore.GetPolicy(key);
        }

        public object GetAttribute(IUserName userName, string attributeName)
        {
            throw new NotSupportedException();
        }

        public void SetAttribute(IUserName userName, string attributeName, object value, IUserOperation userOperation)
        {
            throw new NotSupportedException();
        }

        public CredentialTypes[] GetUserLogOnPolicy(IUserName userName)
        {
            var authEngine = new RenvaRa.AuthEngine();
            // GetFullSamName produces the DOMAIN\SAM text that matches the DomainSamName type code
            // passed with it.
            var logOnPolicy = authEngine.GetUserLogonPolicy(GetFullSamName(userName), (int)UserNameType.DomainSamName);

            // The result is cast to a ulong sequence and then mapped by ToCredentialTypes; engine
            // errors, and a null user name, propagate to the caller here and in
            // GetUserSessionPolicy.
            return ((IEnumerable<ulong>)logOnPolicy).ToCredentialTypes();
        }

        public CredentialTypes[] GetUserSessionPolicy(IUserName userName)
        {
            var authEngine = new RenvaRa.AuthEngine();
            var sessionPolicy = authEngine.GetUserSessionPolicy(GetFullSamName(userName), (int)UserNameType.DomainSamName);

            return ((IEnumerable<ulong>)sessionPolicy).ToCredentialTypes();
        }

        /// <summary>
        /// Unlike the logon and session lookups, any failure here, a null user name included, is
        /// traced and turned into an empty array, so callers see an error as an empty policy.
        /// </summary>
        public CredentialTypes[] GetUserVpnPolicy(IUserName userName)
        {
            using var _ = DP.Trace.Hdr(this);
            try
            {
                var authEngine = new RenvaRa.AuthEngine();
                var VpnPolicy = authEngine.GetUserVpnPolicy(GetFullSamName(userName), (int)UserNameType.DomainSamName);

                return ((IEnumerable<ulong>)VpnPolicy).ToCredentialTypes();
            }
            catch (Exception e)
            {
                DP.Trace.Error(e);
                return new CredentialTypes[0];
            }
        }

        /// <summary>
        /// Validates both arguments and checks that the operation wraps an IAuthOperation2 COM
        /// object. It then has the token provider check the password and marks Password as enrolled
        /// on the operation. The enrollment state is set only if Authenticate returns without
        /// throwing.
        /// </summary>
        public IUserOperation AuthenticatePassword(IUserOperation userOperation, SecureString password)
        {
            using var _ = DP.Trace.Hdr(this);

            if (userOperation == null)
            {
                throw new ArgumentNullException(nameof(userOperation));
            }

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            var userOperationCore = userOperation.ValidateUserOperationCore();
            if (!(userOperationCore.ComOperation is RenvaRa.IAuthOperation2))
                throw new ArgumentException($"Operation com object is not {typeof(RenvaRa.IAuthOperation2)}", nameof(userOperation));

            passwordToken.Authenticate(userOperation, password);
            userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Password, true);
            return userOperation;
        }

        public IUserOperation CreateUser(IUserName userName, SecureString password)
        {
            using var _ = DP.Trace.Hdr(this);

            // The inner core creates the user, then a new IntelUserOperationFactory wraps the
            // result, so callers get an IntelUserOperation that has the Intel-specific members.
            var userOperation = dpApiCore.CreateUser(userName, password);
            var userOperationFactory = new IntelUserOperationFactory();
            
            return userOperationFactory.Create(userOperation);
        }

        public void DeleteCredential(IUserOperation userOperation, CredentialTypes credentialType)
        {
            var userOperationCore = userOperation.ValidateUserOperationCore();
            // Virtual cards and biometric emergency keys each go to their own provider; every
            // other type is deleted on the COM operation by its numeric flag value.
            if (credentialType == CredentialTypes.VirtualCard)
            {
                var cardProvider = new VirtualCardProvider();
                cardProvider.Delete(userOperationCore.ComOperation);
            }
            else if(credentialType == CredentialTypes.BiometricEmergencyKey)
            {
                var spareKeyProvider = new SpareKeyProvider();
                spareKeyProvider.Delete(userOperationCore.ComOperation);
            }
            else
            {
                ((RenvaRa.IAuthOperation)userOperationCore.ComOperation).DeleteToken((ulong)credentialType);
            }
            

            // Local enrollment state is cleared only after the deletion returns without throwing.
            userOperationCore.SetCredentialEnrollmentState(credentialType, false);
        }

        public void DeleteUser(IUserName userName)
        {
            throw new NotSupportedException();
        }

        public string TranslateName(string userName, UserNameType sourceType, UserNameType destinationType)
        {
            return dpApiCore.TranslateName(userName, sourceType, destinationType);
        }

        public bool IsPasswordRandomized(IUserName userName)
        {
            return false;
        }

        public string GetSecret(IUserOperation userOperation, string secretName)
        {
            throw new NotSupportedException();
        }

        public void SetSecret(IUserOperation userOperation, string secretName, string value)
        {
            throw new NotSupportedException();
        }

        public bool IsSecretExisted(IUserOperation userOperation, string secretName)
        {
            throw new NotSupportedException();
        }

        public void DeleteSecret(IUserOperation userOperation, string secretName)
        {
            throw new NotSupportedException();
        }

        public IReadOnlyList<IUserName> GetEnrolledUsers()
        {
            return dpApiCore.GetEnrolledUsers();
        }

        public IReadOnlyList<IAuthenticationDomainInfo> GetAuthenticationDomains()
        {
            return dpApiCore.GetAuthenticationDomains();
        }

        public void SetAuthenticationDomains(IEnumerable<IAuthenticationDomainInfo> domainInfo)
        {
            dpApiCore.SetAuthenticationDomains(domainInfo);
        }

        private static string GetFullSamName(IUserName userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            return string.IsNullOrEmpty(userName.DomainName) ? userName.SamName : userName.DomainName + '\\' + userName.SamName;
        }

        /// <summary>
        /// No kiosk is ever reported, and SetKioskUser throws, yet KioskUserChanged subscriptions
        /// still go through to the inner core.
        /// </summary>
        public IUserOperation CurrentKioskUser => null;
        public bool IsKioskSession => false;

        public event EventHandler<KioskUserChangedEventArgs> KioskUserChanged
        {
            add => dpApiCore.KioskUserChanged += value;
            remove => dpApiCore.KioskUserChanged -= value;
        }

        public void SetKioskUser(IUserOperation userOperation)
        {
            throw new NotSupportedException();
        }

        public static bool CheckPolicyIsInstalled()
        {
            // Being static, it traces under a text label instead of an instance.
            using var _ = DP.Trace.Hdr($"{nameof(IntelApiCore)}.{nameof(CheckPolicyIsInstalled)}");

            try
            {
                return new RenvaRa.AuthEngine().CheckPolicyIsInstalled();
            }
            catch (Exception e)
            {
                DP.Trace.Error(e);
                // The error is logged and rethrown unchanged, unlike GetUserVpnPolicy, which
                // swallows it.
                throw;
            }
        }
    }
}
