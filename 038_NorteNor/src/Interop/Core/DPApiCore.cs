/*
 * Wraps a native authentication core in one managed object per application domain. The constructor
 * starts the core, loads the installed credential tokens, sets up kiosk notification when the
 * session is flagged as a kiosk session, and fills the policy cache; Dispose or the finalizer
 * stops the core again. The user, credential, attribute and secret methods validate their user
 * name or user operation first, then call native functions and free any unmanaged buffer they
 * return in a finally block. AuthenticatePassword and DeleteCredential look up the token GUID
 * recorded at start-up, so a credential type that was not installed makes them throw. The static
 * currentInstance is both the single-instance guard and the path by which the hidden kiosk message
 * window reaches the object to clear the kiosk user.
 */
namespace NorteNor.Interop.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using NorteNor.Interop.Core.Policy;

    public sealed class DPApiCore : IDPApiCore, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared by Dispose; while it is non-null a second constructor
        /// call throws. The nested WndProcWindow also reads it to reach the live instance when a
        /// kiosk broadcast arrives.
        /// </summary>
        private static DPApiCore currentInstance;

        /// <summary>
        /// Maps each installed credential type to the GUID of its native token, filled once at
        /// construction; indexing it with a type that is not installed throws KeyNotFoundException.
        /// </summary>
        private Dictionary<CredentialTypes, Guid> installedCredentials;

        public IUserOperation CurrentKioskUser { get; private set; }

        public bool IsKioskSession { get; private set; }

        /// <summary>
        /// Starts with an empty handler so SetKioskUserCore can raise the event without a null
        /// check even when no subscriber exists.
        /// </summary>
        public event EventHandler<KioskUserChangedEventArgs> KioskUserChanged = (c, e) => { };

        private const string kioskMessageName = "DPPT_BROADCAST_NOTIFICATION";

        /// <summary>
        /// Stays 0 unless InitializeKiosk finds a kiosk session and registers the broadcast
        /// message.
        /// </summary>
        private int kioskMessageId;

        private WndProcWindow wndProcWindow;

        private int processId;

        /// <summary>
        /// Start-up order: claim the single-instance slot, start the native core, then load
        /// credentials, kiosk state and policies.
        /// </summary>
        public DPApiCore()
        {
            using (DP.Trace.Hdr(this))
            {
                lock (this)
                {
                    if (currentInstance != null)
                        throw new InvalidOperationException("You can not have more than one instance per domain. Dispose previous instance to create new.");

                    currentInstance = this;
                    try
                    {
                        // If this throws, no core is running, so the slot is released and the
                        // finalizer is suppressed; otherwise the finalizer would call
                        // TerminateCore for a core that never started.
                        NativeMethods.InitializeCore();
                    }
                    catch
                    {
                        // The core did not start, so there is nothing to terminate.
                        currentInstance = null;
                        GC.SuppressFinalize(this);
                        throw;
                    }
                    try
                    {
                        // A failure in any of these three steps runs Dispose, which terminates the
                        // started core and clears currentInstance before the exception is
                        // rethrown, so a new instance can be created later.
                        InitializeInstalledCredentials();
                        InitializeKiosk();
                        InitializePolicy();
                    }
                    catch
                    {
                        Dispose();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the native token list, a contiguous array of GUIDs, and asks the core for level 1
        /// information on each token to learn its credential type.
        /// </summary>
        private void InitializeInstalledCredentials()
        {
            using (DP.Trace.Hdr(this))
            {
                installedCredentials = new Dictionary<CredentialTypes, Guid>();

                uint tokensCount = 0;

                IntPtr tokensArrayPtr = IntPtr.Zero;

                try
                {
                    NativeMethods.GetTokenCountCore(ref tokensCount, ref tokensArrayPtr);

                    // tokensCount is unsigned, so this returns only when there are no tokens or no
                    // array; the dictionary is then empty and any later credential lookup throws.
                    if (tokensCount <= 0 || tokensArrayPtr == IntPtr.Zero)
                        return;

                    IntPtr pTokenGuid = tokensArrayPtr;

                    for (uint i = 0; i < tokensCount; i++)
                    {
                        Guid tokenGuid = (Guid)Marshal.PtrToStructure(pTokenGuid, typeof(Guid));

                        IntPtr infoPtr = IntPtr.Zero;

                        try
                        {
                            // Level 1 is the only info level requested here and is read as
                            // DPAuthenticationTokenInfo1; a token whose info pointer comes back
                            // zero is skipped but still advanced past.
                            NativeMethods.GetTokenInfoCore(ref tokenGuid, 1, ref infoPtr);

                            if (infoPtr != IntPtr.Zero)
                            {
                                var info = (NativeMethods.DPAuthenticationTokenInfo1)Marshal.PtrToStructure(infoPtr, typeof(NativeMethods.DPAuthenticationTokenInfo1));

                                DP.Trace.Message("Installed credential: " + info.CredentialType);

                                // Dictionary.Add throws ArgumentException if two tokens report the
                                // same credential type, and that exception aborts construction
                                // through the constructor's Dispose path.
                                installedCredentials.Add(info.CredentialType, tokenGuid);
                            }
                        }
                        finally
                        {
                            if (infoPtr != IntPtr.Zero)
                                NativeMethods.BufferFree(infoPtr);
                        }

                        // Steps to the next GUID in the array; Marshal.SizeOf(Guid) is 16 bytes,
                        // so the third token is read at offset 32.
                        pTokenGuid += Marshal.SizeOf(typeof(Guid));
                    }
                }
                finally
                {
                    // The token array is released even if reading a token's info throws partway
                    // through the loop.
                    if (tokensArrayPtr != IntPtr.Zero)
                        NativeMethods.BufferFree(tokensArrayPtr);
                }
            }
        }

        /// <summary>
        /// Decides kiosk mode from the registry and, only in kiosk mode, creates a hidden message
        /// window that listens for the broadcast notification.
        /// </summary>
        private void InitializeKiosk()
        {
            using (DP.Trace.Hdr(this))
            {
                // The key is per terminal-services session, e.g. session 2 gives a key ending in
                // "Session\2", formatted invariantly so the digits never depend on culture.
                var registryPath = @"SOFTWARE\NorteNor\Kiosk\Session\" + Process.GetCurrentProcess().SessionId.ToString("D", CultureInfo.InvariantCulture);

                // Reads the value through the 32-bit registry view and falls back to false when
                // the value is missing.
                IsKioskSession = RegistryHelper.GetValue("KioskAccount", registryPath, false, RegistryHive.LocalMachine, RegistryView.Registry32);

                DP.Trace.Message("IsKioskSession: " + IsKioskSession);

                if (!IsKioskSession)
                    return;

                // RegisterWindowMessage returns the same id in every process that registers the
                // same name, which is what lets the window recognise the broadcast.
                kioskMessageId = NativeMethods.RegisterWindowMessage(kioskMessageName);

                processId = Process.GetCurrentProcess().Id;

                wndProcWindow = new WndProcWindow(kioskMessageId, processId);

                // Creating the handle with default CreateParams gives a window that receives
                // messages; it is destroyed in Dispose(true).
                wndProcWindow.CreateHandle(new CreateParams());
            }
        }

        public void SetKioskUser(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                // ValidateUserOperationCore returns null for operations not built by
                // UserOperationFactory, and such operations are rejected here before the kiosk
                // user changes.
                if (userOperation.ValidateUserOperationCore() == null)
                    throw new InvalidOperationException($"Can not set kiosk user, that created in custom factory. {typeof(IUserOperation)} should be provided by {typeof(UserOperationFactory)}");

                SetKioskUserCore(userOperation);
            }
        }

        /// <summary>
        /// Shared by SetKioskUser and the kiosk message window, which passes null to clear the
        /// user.
        /// </summary>
        private void SetKioskUserCore(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                // Assigning the same reference again raises no event.
                if (ReferenceEquals(CurrentKioskUser, userOperation))
                    return;

                // The arguments are built before the assignment so they carry both the previous
                // and the new user.
                var args = new KioskUserChangedEventArgs(CurrentKioskUser, userOperation);

                CurrentKioskUser = userOperation;

                KioskUserChanged(this, args);
            }
        }

        /// <summary>
        /// Reads user info level 4, whose buffer is a UserInfo4Prefix followed directly by
        /// LogonPoliciesCount 64-bit policy values.
        /// </summary>
        public CredentialTypes[] GetUserLogOnPolicy(IUserName userName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                IntPtr infoPtr = IntPtr.Zero;

                try
                {
                    NativeMethods.GetUserInfoCore(user.OriginalUserName, user.OriginalUserNameType, (uint)NativeMethods.DPUserInfoLevel.UserInfoLevel4, ref infoPtr);
                    var info = (NativeMethods.UserInfo4Prefix)Marshal.PtrToStructure(infoPtr, typeof(NativeMethods.UserInfo4Prefix));
                    // The policy array starts right after the prefix; with a 16-byte prefix and 3
                    // policies, the values occupy bytes 16 to 39 of the buffer.
                    var pPolicies = infoPtr + Marshal.SizeOf(typeof(NativeMethods.UserInfo4Prefix));
                    var policies = new long[info.LogonPoliciesCount];
                    Marshal.Copy(pPolicies, policies, 0, policies.Length);

                    // The values are copied as signed longs because Marshal.Copy has no unsigned
                    // overload, then reinterpreted as UInt64 for ToCredentialTypes.
                    var result = policies.Select(p => (UInt64)p).ToCredentialTypes();

                    DP.Trace.Message("UserLogOnPolicy " + string.Join(",", result));

                    return result;
                }
                finally
                {
                    if (infoPtr != IntPtr.Zero)
                        NativeMethods.BufferFree(infoPtr);
                }
            }
        }

        /// <summary>
        /// Same layout as GetUserLogOnPolicy, but reads info level 5 and its SessionPoliciesCount
        /// values after a UserInfo5Prefix.
        /// </summary>
        public CredentialTypes[] GetUserSessionPolicy(IUserName userName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                IntPtr infoPtr = IntPtr.Zero;

                try
                {
                    NativeMethods.GetUserInfoCore(user.OriginalUserName, user.OriginalUserNameType, (uint)NativeMethods.DPUserInfoLevel.UserInfoLevel5, ref infoPtr);
                    var info = (NativeMethods.UserInfo5Prefix)Marshal.PtrToStructure(infoPtr, typeof(NativeMethods.UserInfo5Prefix));
                    var pPolicies = infoPtr + Marshal.SizeOf(typeof(NativeMethods.UserInfo5Prefix));
                    var policies = new long[info.SessionPoliciesCount];
                    Marshal.Copy(pPolicies, policies, 0, policies.Length);
                    var result = policies.Select(p => (UInt64)p).ToCredentialTypes();

                    DP.Trace.Message("UserSession " + string.Join(",", result));

                    return result;
                }
                finally
                {
                    if (infoPtr != IntPtr.Zero)
                        NativeMethods.BufferFree(infoPtr);
                }
            }
        }

        /// <summary>
        /// Reports unavailability only when the native check throws COMException; any other
        /// exception still propagates to the caller.
        /// </summary>
        public bool IsServerAvailable(IUserName userName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                try
                {
                    NativeMethods.CheckServiceAvailableCore(user.OriginalUserName, user.OriginalUserNameType);
                }
                catch (COMException)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Authenticates the operation's user with a password through the installed Password token
        /// and, on success, records Password as verified and enrolled on the operation.
        /// </summary>
        public IUserOperation AuthenticatePassword(IUserOperation userOperation, SecureString password)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userOperation.ValidateUserOperationCore();

                // A null password throws, but an empty one is allowed and skips Validate, so an
                // empty password still reaches the native call.
                if (password == null)
                    throw new ArgumentNullException(nameof(password));

                if (password.Length != 0)
                    password.Validate();

                // The password is copied to unmanaged UTF-16 memory, which the outer finally
                // zeroes and frees whether or not authentication succeeds.
                var unmanagedPasswordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);

                try
                {
                    // Only the keyboard layout is set on the managed structure; the password
                    // characters are written straight into the unmanaged copy so they never sit in
                    // a managed string.
                    var info = new NativeMethods.DPPasswordAuthInfo
                    {
                        KeyboardLayout = CultureInfo.CurrentCulture.KeyboardLayoutId
                    };

                    int size = Marshal.SizeOf(info);

                    var pInfo = Marshal.AllocHGlobal(size);

                    try
                    {
                        Marshal.StructureToPtr(info, pInfo, false);

                        // Finds the byte offset of the Password field inside the marshalled
                        // structure so the characters can be copied in place.
                        var p = pInfo + Marshal.OffsetOf(typeof(NativeMethods.DPPasswordAuthInfo), "Password").ToInt32();

                        // Copies two bytes per UTF-16 character: an 8-character password copies 16
                        // bytes.
                        NativeMethods.CopyMemory(p, unmanagedPasswordPtr, password.Length * 2);

                        // Throws KeyNotFoundException when no Password token was installed at
                        // start-up.
                        var tokenGuid = installedCredentials[CredentialTypes.Password];

                        NativeMethods.AuthenticatePasswordCore(ref tokenGuid, user.OperationHandle, size, pInfo, IntPtr.Zero, IntPtr.Zero);
                    }
                    finally
                    {
                        // The structure holds the password, so it is zeroed before the memory is
                        // freed, on both success and failure.
                        NativeMethods.ZeroMemory(pInfo, (uint)size);
                        Marshal.FreeHGlobal(pInfo);
                    }
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(unmanagedPasswordPtr);
                }

                // Reached only when AuthenticatePasswordCore did not throw, so a failed
                // authentication leaves the verified and enrolled states unchanged.
                user.RaiseVerifiedCredentialsChanged(CredentialTypes.Password);
                user.SetCredentialEnrollmentState(CredentialTypes.Password, true);

                // Returns the same operation object that was passed in, now updated.
                return userOperation;
            }
        }

        public void DeleteUser(IUserName userName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                // The first argument is passed as null; the user is identified only by the
                // validated original name and its name type.
                NativeMethods.DeleteUserCore(null, user.OriginalUserName, user.OriginalUserNameType);
            }
        }

        /// <summary>
        /// Creates the user with the password as its first credential and returns an operation
        /// for the new user.
        /// </summary>
        public IUserOperation CreateUser(IUserName userName, SecureString password)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                // Unlike AuthenticatePassword, there is no null or empty check before Validate
                // here.
                password.Validate();

                var unmanagedPasswordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);

                try
                {
                    NativeMethods.CreateUserCore(user.OriginalUserName, user.OriginalUserNameType, unmanagedPasswordPtr);
                }
                finally
                {
                    // The unmanaged password copy is zeroed and freed even if user creation fails.
                    Marshal.ZeroFreeGlobalAllocUnicode(unmanagedPasswordPtr);
                }

                // A fresh factory builds the returned operation from the caller's userName, not
                // from the validated copy.
                return new UserOperationFactory().Create(userName);
            }
        }

        /// <summary>
        /// Deletes the credential through its installed token and marks it not enrolled.
        /// </summary>
        public void DeleteCredential(IUserOperation userOperation, CredentialTypes credentialType)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userOperation.ValidateUserOperationCore();

                DP.Trace.Message("Delete credential " + credentialType);

                // Throws KeyNotFoundException for a credential type with no installed token,
                // before any native call is made.
                var tokenGuid = installedCredentials[credentialType];

                NativeMethods.DeleteTokenCore(ref tokenGuid, user.OperationHandle);

                // Runs only after the native delete returns, so the enrolled flag is cleared only
                // when the deletion itself did not throw.
                user.SetCredentialEnrollmentState(credentialType, false);
            }
        }

        public string TranslateName(string userName, UserNameType sourceType, UserNameType destinationType)
        {
            using (DP.Trace.Hdr(this))
            {
                if (string.IsNullOrWhiteSpace(userName))
                    throw new ArgumentException("Value cannot be null or whitespace.", nameof(userName));

                DP.Trace.Message("Original user name " + userName);

                DP.Trace.Message($"Translate from {sourceType} to {destinationType}");

                var ptrToTranslatedName = IntPtr.Zero;

                try
                {
                    // Errors come back as a negative HRESULT rather than an exception, and any
                    // negative value makes the method return an empty string.
                    int hresult = NativeMethods.TranslateNameCore(userName, sourceType, destinationType, ref ptrToTranslatedName);

                    if (hresult < 0)
                        return string.Empty;

                    return Marshal.PtrToStringUni(ptrToTranslatedName);
                }
                finally
                {
                    // The translated-name buffer is freed on every path, including the error path
                    // where a pointer may still have been set.
                    if (ptrToTranslatedName != IntPtr.Zero)
                        NativeMethods.BufferFree(ptrToTranslatedName);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [password is randomized]. Defines if user password should be randomly generated.
        /// </summary>
        public bool IsPasswordRandomized(IUserName userName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                var ptrUserInfo = IntPtr.Zero;

                try
                {
                    // Reuses level 4 user info but reads only the prefix flags.
                    NativeMethods.GetUserInfoCore(user.OriginalUserName, user.OriginalUserNameType, (uint)NativeMethods.DPUserInfoLevel.UserInfoLevel4, ref ptrUserInfo);

                    var userInfoPrefix = (NativeMethods.UserInfo4Prefix)Marshal.PtrToStructure(ptrUserInfo, typeof(NativeMethods.UserInfo4Prefix));

                    // Only the low two bits count, and only the pattern 10 means randomized: Flags
                    // 2 or 6 gives true, while Flags 3 or 1 gives false.
                    bool isRndPasword = (userInfoPrefix.Flags & 3u) == 2u;

                    DP.Trace.Message("IsRandomized: " + isRndPasword);

                    return isRndPasword;
                }
                finally
                {
                    if (ptrUserInfo != IntPtr.Zero)
                        NativeMethods.BufferFree(ptrUserInfo);
                }
            }
        }

        /// <summary>
        /// Keyed by policy key string; filled by InitializePolicy during construction and extended
        /// or overwritten by RegisterPolicy.
        /// </summary>
        private Dictionary<string, IPolicy> policyCache;

        /// <summary>
        /// Registers the built-in policies; each entry pairs a policy name with its key from
        /// PolicyKeysMapping, and the Boolean ones also set edit rights and a default value.
        /// </summary>
        private void InitializePolicy()
        {
            policyCache = new Dictionary<string, IPolicy>
            {
                [PolicyNames.CredentialsRoamingKey] = new SimplePolicy<Boolean>(nameof(PolicyNames.CredentialsRoaming), PolicyNames.PolicyKeysMapping[PolicyNames.CredentialsRoamingKey], PolicyEditRights.Admin | PolicyEditRights.Manager, false),
                [PolicyNames.LogonAdminNaggingPeriodKey] = new NaggingPeriodPolicy(nameof(PolicyNames.LogonAdminNaggingPeriod), PolicyNames.PolicyKeysMapping[PolicyNames.LogonAdminNaggingPeriodKey]),
                [PolicyNames.LogonAdminNaggingPeriodReminderKey] = new EnumPolicy<NaggingPeriodReminder>(nameof(PolicyNames.LogonAdminNaggingPeriodReminder), PolicyNames.PolicyKeysMapping[PolicyNames.LogonAdminNaggingPeriodReminderKey]),
                [PolicyNames.LogonAdminPolicyKey] = new SimplePolicy<CredentialTypes[]>(nameof(PolicyNames.LogonAdminPolicy), PolicyNames.PolicyKeysMapping[PolicyNames.LogonAdminPolicyKey]),
                [PolicyNames.LogonUserNaggingPeriodKey] = new NaggingPeriodPolicy(nameof(PolicyNames.LogonUserNaggingPeriod), PolicyNames.PolicyKeysMapping[PolicyNames.LogonUserNaggingPeriodKey]),
                [PolicyNames.LogonUserNaggingPeriodReminderKey] = new EnumPolicy<NaggingPeriodReminder>(nameof(PolicyNames.LogonUserNaggingPeriodReminder), PolicyNames.PolicyKeysMapping[PolicyNames.LogonUserNaggingPeriodReminderKey]),
                [PolicyNames.LogonUserPolicyKey] = new SimplePolicy<CredentialTypes[]>(nameof(PolicyNames.LogonUserPolicy), PolicyNames.PolicyKeysMapping[PolicyNames.LogonUserPolicyKey]),
                [PolicyNames.NetworkSupportKey] = new SimplePolicy<Boolean>(nameof(PolicyNames.NetworkSupport), PolicyNames.PolicyKeysMapping[PolicyNames.NetworkSupportKey], PolicyEditRights.Admin | PolicyEditRights.Manager, true),
                [PolicyNames.PasswordManagerDisabledKey] = new SimplePolicy<Boolean>(nameof(PolicyNames.PasswordManagerDisabled), PolicyNames.PolicyKeysMapping[PolicyNames.PasswordManagerDisabledKey], PolicyEditRights.Admin | PolicyEditRights.Manager, false),
                [PolicyNames.SelfEnrollmentKey] = new SelfEnrollmentPolicy(),
                [PolicyNames.SessionAdminPolicyKey] = new SimplePolicy<CredentialTypes[]>(nameof(PolicyNames.SessionAdminPolicy), PolicyNames.PolicyKeysMapping[PolicyNames.SessionAdminPolicyKey]),
                [PolicyNames.SessionUserPolicyKey] = new SimplePolicy<CredentialTypes[]>(nameof(PolicyNames.SessionUserPolicy), PolicyNames.PolicyKeysMapping[PolicyNames.SessionUserPolicyKey]),
                [PolicyNames.StandaloneModeKey] = new SimplePolicy<Boolean>(nameof(PolicyNames.StandaloneMode), PolicyNames.PolicyKeysMapping[PolicyNames.StandaloneModeKey], PolicyEditRights.Admin | PolicyEditRights.Manager, false),
                [PolicyNames.SupportedUserTypesKey] = new SupportedUserTypesPolicy()
            };
        }

        /// <summary>
        /// Adds a policy or replaces the one already registered under the same key, since indexer
        /// assignment overwrites existing entries.
        /// </summary>
        public void RegisterPolicy(string policyKey, IPolicy policy)
        {
            using (DP.Trace.Hdr(this))
            {
                if (string.IsNullOrWhiteSpace(policyKey))
                    throw new ArgumentException("Value cannot be null or whitespace.", "policyKey");

                if (policy == null)
                    throw new ArgumentNullException("policy");

                DP.Trace.Message("Register key " + policyKey);
                DP.Trace.Message(policy.GetType().ToString());

                policyCache[policyKey] = policy;
            }
        }

        public IPolicy GetPolicy(string key)
        {
            using (DP.Trace.Hdr(this))
            {
                if (string.IsNullOrWhiteSpace(key))
                    throw new ArgumentException("Value cannot be null or whitespace.", "key");

                DP.Trace.Message("Key " + key);

                // Policies implementing IInitializable are initialized on first lookup, and
                // EnsureInitialized is called again on every later lookup.
                if (policyCache.TryGetValue(key, out IPolicy result))
                {
                    (result as IInitializable)?.EnsureInitialized();
                    return result;
                }
                else
                    throw new KeyNotFoundException("Policy key " + key + " not registered.");
            }
        }

        /// <summary>
        /// Returns the attribute value, or null when the native read reports the attribute as
        /// missing through FileNotFoundException.
        /// </summary>
        public object GetAttribute(IUserName userName, string attributeName)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                // A null name gets ArgumentNullException, while an empty or whitespace name gets
                // ArgumentException.
                if (attributeName == null)
                    throw new ArgumentNullException("attributeName");

                if (string.IsNullOrWhiteSpace(attributeName))
                    throw new ArgumentException("Attribute name cannot be empty.", nameof(attributeName));

                DP.Trace.Message("Read attribute " + attributeName);

                object attributeValue;

                try
                {
                    // Any failure other than FileNotFoundException propagates to the caller.
                    NativeMethods.GetAttributeCore(
                                user.OriginalUserName,
                                user.OriginalUserNameType,
                                attributeName,
                                out attributeValue);
                }
                catch (System.IO.FileNotFoundException)
                {
                    return null;
                }

                return attributeValue;
            }
        }

        /// <summary>
        /// Writes or clears a user attribute; the value is normalized first so the native call
        /// receives a byte array, a string or an object array.
        /// </summary>
        public void SetAttribute(IUserName userName, string attributeName, object value, IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                var user = userName.Validate();

                if (attributeName == null)
                    throw new ArgumentNullException("attributeName");

                if (string.IsNullOrWhiteSpace(attributeName))
                    throw new ArgumentException("Attribute name must be none empty.", "attributeName");

                DP.Trace.Message("set attribute " + attributeName);

                // The operation is validated after the user name and attribute name checks, so
                // those argument errors are reported first.
                var userOperationImpl = userOperation.ValidateUserOperationCore();

                // Byte arrays and strings pass through unchanged; any other enumerable becomes an
                // object array and a single value is wrapped, e.g. a List<int> of 1 and 2 becomes
                // object[] {1, 2} and 5 becomes object[] {5}.
                if ((!(value is byte[])) && (!(value is string)))
                {
                    var enumerable = value as System.Collections.IEnumerable;

                    if (enumerable != null)
                        value = enumerable.Cast<object>().ToArray();
                    else if (value != null)
                        value = new object[] { value };
                }

                // A null value selects the clear action instead of update, so passing null removes
                // the attribute rather than storing an empty value.
                if (value == null)
                {
                    NativeMethods.SetAttributeCore(
                        user.OriginalUserName,
                        user.OriginalUserNameType,
                        attributeName,
                        NativeMethods.DPUserAttributeAction.UserAttributeActionClear,
                        userOperationImpl.OperationHandle,
                        ref value);
                }
                else
                {
                    NativeMethods.SetAttributeCore(
                        user.OriginalUserName,
                        user.OriginalUserNameType,
                        attributeName,
                        NativeMethods.DPUserAttributeAction.UserAttributeActionUpdate,
                        userOperationImpl.OperationHandle,
                        ref value);
                }
            }
        }

        /// <summary>
        /// Reads a named secret through the operation's handle and returns it as a null-terminated
        /// UTF-16 string.
        /// </summary>
        public string GetSecret(IUserOperation userOperation, string secretName)
        {
            using (DP.Trace.Hdr(this))
            {
                if (string.IsNullOrWhiteSpace(secretName))
                    throw new ArgumentException("Secret name should be provided.", "secretName");

                DP.Trace.Message("Secret name: " + secretName);

                var userOperationImpl = userOperation.ValidateUserOperationCore();

                var secretValue = new NativeMethods.DataBlob();

                try
                {
                    NativeMethods.ReadSecret(userOperationImpl.OperationHandle, secretName, ref secretValue);

                    return Marshal.PtrToStringUni(secretValue.DataPtr);
                }
                finally
                {
                    // The native blob is freed after the string has been copied into managed
                    // memory, and also when ReadSecret throws.
                    NativeMethods.BufferFree(secretValue.DataPtr);
                }
            }
        }

        /// <summary>
        /// Stores a non-empty string secret under the operation's handle; empty or whitespace
        /// values are rejected.
        /// </summary>
        public void SetSecret(IUserOperation userOperation, string secretName, string value)
        {
            using (DP.Trace.Hdr(this))
            {
                var userOperationImpl = userOperation.ValidateUserOperationCore();

                if (string.IsNullOrWhiteSpace(secretName))
                    throw new ArgumentException("Secret name should be provided.", "secretName");

                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Value of secret should be provided.", "value");

                DP.Trace.Message("Secret name:" + secretName);

                // The length is in bytes and includes the terminating null character: "abc" gives
                // 6 + 2 = 8.
                var stringBlob = new NativeMethods.StringBlob
                {
                    Data = Encoding.Unicode.GetByteCount(value) + sizeof(char),
                    DataStr = value
                };

                NativeMethods.WriteSecret(userOperationImpl.OperationHandle, secretName, ref stringBlob);
            }
        }

        /// <summary>
        /// Validates the operation, then checks existence by the operation's user name rather than
        /// through the operation handle.
        /// </summary>
        public bool IsSecretExisted(IUserOperation userOperation, string secretName)
        {
            using (DP.Trace.Hdr(this))
            {
                userOperation.ValidateUserOperationCore();

                var user = ValidationExtensions.Validate(userOperation.UserName);

                if (string.IsNullOrWhiteSpace(secretName))
                    throw new ArgumentException("Secret name should be provided.", "secretName");

                // Any non-zero native result counts as existing.
                if (NativeMethods.DoesSecretExist(user.OriginalUserName, user.OriginalUserNameType, secretName) != 0)
                    return true;

                return false;
            }
        }

        public void DeleteSecret(IUserOperation userOperation, string secretName)
        {
            using (DP.Trace.Hdr(this))
            {
                var userOperationImpl = userOperation.ValidateUserOperationCore();

                if (string.IsNullOrWhiteSpace(secretName))
                    throw new ArgumentException("Secret name should be provided.", "secretName");

                DP.Trace.Message("Secret name " + secretName);

                // Deletion goes through the operation handle, so the operation must be valid for
                // the secret's user.
                NativeMethods.DeleteSecret(userOperationImpl.OperationHandle, secretName);
            }
        }

        /// <summary>
        /// Makes Dispose(bool) run its cleanup only once, whether reached from Dispose or the
        /// finalizer.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Collects the user names from every enabled authentication domain, merging names that
        /// differ only in case, and parses each into a user name object.
        /// </summary>
        public IReadOnlyList<IUserName> GetEnrolledUsers()
        {
            using (DP.Trace.Hdr(this))
            {
                var enrolledUsers = new List<IUserName>();

                var domainUserNames = new List<string>();

                // Get enrolled users from enabled authentication domains.

                var domains = GetAuthenticationDomains()
                                .Where(p => p.IsEnabled)
                                .Select(p => AuthenticationDomainInfo.GetDomainName(p.AuthenticationDomain))
                                .ToList();

                foreach (var domain in domains)
                {
                    var ptrToNamesArray = IntPtr.Zero;

                    int size = 0;

                    try
                    {
                        DP.Trace.Message("Retrieve data from: " + domain);

                        // The native call returns an array of pointers to UTF-16 strings, with
                        // size as the element count.
                        NativeMethods.GetAuthDomainUsers(domain, ref size, ref ptrToNamesArray);

                        for (int i = 0; i < size; i++)
                        {
                            // Entry i sits IntPtr.Size * i bytes into the array; on a 64-bit
                            // process the third name pointer is at offset 16.
                            IntPtr p = ptrToNamesArray + IntPtr.Size * i;

                            string userName = Marshal.PtrToStringUni(Marshal.ReadIntPtr(p));

                            // A name is kept only if no earlier name matches it ignoring case, so
                            // "DOM\bob" after "DOM\Bob" is dropped and the first spelling wins
                            // across all domains.
                            if (domainUserNames.All(d => string.Compare(d, userName, StringComparison.InvariantCultureIgnoreCase) != 0))
                            {
                                DP.Trace.Message("User name: " + userName);
                                domainUserNames.Add(userName);
                            }
                        }
                    }
                    finally
                    {
                        // Each domain's array is freed before the next domain is read, including
                        // when reading a name throws.
                        if (ptrToNamesArray != IntPtr.Zero)
                            NativeMethods.BufferFree(ptrToNamesArray);
                    }
                }

                foreach (var name in domainUserNames)
                {
                    // Parsing happens after all domains are read, so a name that UserName.Parse
                    // rejects makes the whole call throw.
                    var userName = UserName.Parse(name);

                    enrolledUsers.Add(userName);
                }

                return enrolledUsers.AsReadOnly();
            }
        }

        /// <summary>
        /// Lists every authentication domain with its active flag, reading level 0 info for each
        /// domain name the core reports.
        /// </summary>
        public IReadOnlyList<IAuthenticationDomainInfo> GetAuthenticationDomains()
        {
            using (DP.Trace.Hdr(this))
            {
                var result = new List<IAuthenticationDomainInfo>();

                var ptrToDomainNameArray = IntPtr.Zero;

                int numberOfDomains = 0;

                try
                {
                    NativeMethods.GetAuthDomains(ref numberOfDomains, ref ptrToDomainNameArray);

                    for (int i = 0; i < numberOfDomains; i++)
                    {
                        var domainName = Marshal.PtrToStringUni(Marshal.ReadIntPtr(ptrToDomainNameArray + IntPtr.Size * i));

                        DP.Trace.Message("Domain name: " + domainName);

                        var infoPtr = IntPtr.Zero;

                        try
                        {
                            // The HRESULT is returned rather than thrown, so it is checked by
                            // hand.
                            int hresult = NativeMethods.GetAuthDomainInfo(domainName, 0, ref infoPtr);

                            DP.Trace.Message("HResult: " + hresult);

                            // Both S_OK and the value 1 are accepted; any other code is turned
                            // into an exception, which stops the listing.
                            if (hresult != NativeMethods.S_OK && hresult != 1)
                                Marshal.ThrowExceptionForHR(hresult);

                            var info = (NativeMethods.DPDomainInfo0)Marshal.PtrToStructure(infoPtr, typeof(NativeMethods.DPDomainInfo0));

                            DP.Trace.Message("IsActive: " + info.IsActive);

                            DP.Trace.Message("HResult: " + hresult);

                            // The third argument is true only for S_OK, which separates domains
                            // whose info returned S_OK from those that returned 1.
                            result.Add(new AuthenticationDomainInfo(domainName, info.IsActive, hresult == NativeMethods.S_OK));
                        }
                        finally
                        {
                            // Each domain's info buffer is freed on every path, and the outer
                            // finally frees the name array afterwards.
                            if (infoPtr != IntPtr.Zero)
                                NativeMethods.BufferFree(infoPtr);
                        }
                    }

                    return result;
                }
                finally
                {
                    if (ptrToDomainNameArray != IntPtr.Zero)
                        NativeMethods.BufferFree(ptrToDomainNameArray);
                }
            }
        }

        /// <summary>
        /// Applies only the enabled-state changes: a domain is updated when it exists in the
        /// current list, its requested state differs from the current one, and it is not read-only.
        /// </summary>
        public void SetAuthenticationDomains(IEnumerable<IAuthenticationDomainInfo> domainInfo)
        {
            using (DP.Trace.Hdr(this))
            {
                if (domainInfo == null)
                    throw new ArgumentNullException("domainInfo");

                // Domains passed in that the core does not report find no join partner and are
                // silently ignored; the query is lazy and runs when the loop starts.
                var changedDomains = from originalDomain in GetAuthenticationDomains()
                                     join newDomain in domainInfo
                                     on originalDomain.AuthenticationDomain equals newDomain.AuthenticationDomain
                                     select new { originalDomain, newDomain }
                                     into c
                                     where c.newDomain.IsEnabled != c.originalDomain.IsEnabled && !c.originalDomain.IsReadOnly
                                     select c.newDomain;

                foreach (var domain in changedDomains)
                {
                    DP.Trace.Message("Changed domains");

                    var name = AuthenticationDomainInfo.GetDomainName(domain.AuthenticationDomain);

                    DP.Trace.Message("Domain name" + name);

                    DP.Trace.Message("IsEnabled: " + domain.IsEnabled);

                    var info = new NativeMethods.DPDomainInfo0
                    {
                        IsActive = domain.IsEnabled
                    };

                    // The level 0 structure is marshalled into unmanaged memory for the native
                    // setter and freed in the finally block.
                    var pInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.DPDomainInfo0)));

                    Marshal.StructureToPtr(info, pInfo, true);

                    IntPtr errorMessage = IntPtr.Zero;

                    try
                    {
                        NativeMethods.SetAuthDomainInfo(name, 0, pInfo, ref errorMessage);

                        // The native setter can report failure through a message string; a message
                        // that is empty or whitespace is treated as success.
                        if (errorMessage != IntPtr.Zero)
                        {
                            var message = Marshal.PtrToStringUni(errorMessage);

                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                DP.Trace.Error(message);
                                // Throwing here stops the loop, and domains updated earlier in the
                                // same call stay changed.
                                throw new InvalidOperationException(message);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pInfo);

                        // The error message buffer belongs to the core and is released with
                        // BufferFree, while the info block uses FreeHGlobal because it was
                        // allocated here.
                        if (errorMessage != IntPtr.Zero)
                            NativeMethods.BufferFree(errorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Explicit disposal releases the window handle as well as the core, then suppresses the
        /// finalizer so cleanup runs only once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        ~DPApiCore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Stops the native core and releases the single-instance slot on both paths; the message
        /// window handle is destroyed only when disposing explicitly, not from the finalizer.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposed)
            {
                NativeMethods.TerminateCore();

                disposed = true;

                // Clearing the slot lets a new instance be constructed in the same application
                // domain.
                currentInstance = null;

                if (disposing)
                    wndProcWindow?.DestroyHandle();
            }
        }

        /// <summary>
        /// Hidden message-only listener created in kiosk sessions; it clears the kiosk user when
        /// another process broadcasts the registered notification.
        /// </summary>
        class WndProcWindow : NativeWindow
        {
            private readonly int id;

            private readonly int processId;

            public WndProcWindow(int id, int processId)
            {
                this.id = id;
                this.processId = processId;
            }

            protected override void WndProc(ref Message m)
            {
                // Reacts only to the registered message with WParam 9, and only when LParam names
                // a process other than this one, so this process's own broadcasts are ignored.
                if (m.Msg == id && m.WParam.ToInt32() == 9)
                    if (m.LParam.ToInt32() != processId)
                    {
                        // Goes through the static instance because the window has no reference to
                        // its owner; the handled message is not passed on to default processing.
                        currentInstance.SetKioskUserCore(null);
                        return;
                    }

                // Every other message, including this process's own broadcasts, gets default
                // NativeWindow processing.
                base.WndProc(ref m);
            }
        }
    }
}
