/*
 * Represents a Windows account, built either by logging on with a user name, domain and password
 * through ChpqPlatformSDKFun.LogonUser, or from an existing WindowsIdentity. Either way it keeps a
 * WindowsIdentity, a WindowsPrincipal and an NTAccount. It stores the domain, name and SID in
 * read-only SecureString fields of the CPTUser base, refreshed through GetUserInformation.
 * Membership checks go through WindowsPrincipal.IsInRole, and IsAdmin chains several of them under
 * impersonation. Static members resolve localized built-in group names and cache a user object for
 * the process identity.
 */
namespace AlleLio.GalraRo
{
    using AlleLio.GalraRo.Xml;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Principal;

    [ComVisible(false)]
    public class CPTWindowsUser : CPTUser, IDisposable
    {
        /// <summary>
        /// Token handle returned by LogonUser; only the credential constructor sets it, and
        /// Dispose(true) closes it.
        /// </summary>
        private IntPtr m_hToken = IntPtr.Zero;
        private WindowsIdentity m_winId;
        private WindowsPrincipal m_winUser;
        private NTAccount m_winAccount;
        /// <summary>
        /// Cache for AdministratorsGroup, filled on the first read and reused afterwards.
        /// </summary>
        protected static string m_sAdminstratorsGroup = null;
        /// <summary>
        /// Cache for CurrentUser; if creation returns null it stays null and is built again on the
        /// next read.
        /// </summary>
        protected static CPTWindowsUser m_CurrentUser = null;

        [ComVisible(false)]
        public WindowsIdentity WindowsIdentityValue
        {
            get
            {
                // Each read builds a new WindowsIdentity from the stored identity's token. After
                // Dispose, m_winId is null and this getter throws.
                return new WindowsIdentity(m_winId.Token);
            }
        }

        [ComVisible(false)]
        public WindowsPrincipal WindowsPrincipalValue
        {
            get {
                // Returns a new principal over the stored identity on every read, not the
                // m_winUser field.
                return new WindowsPrincipal(m_winId);
            }
        }

        [ComVisible(false)]
        public NTAccount NTAccountValue
        {
            get
            {
                // Translates the account SID to a DOMAIN\name account on each read, through a
                // fresh identity built from the token.
                WindowsIdentity identity = new WindowsIdentity(m_winId.Token);
                NTAccount account = (NTAccount)identity.User.Translate(typeof(NTAccount));
                return account;
            }
        }

        [ComVisible(false)]
        public static string AdministratorsGroup
        {
            get
            {
                // Translates the built-in Administrators SID, so the name follows the system
                // language, then strips a domain prefix. For example, "BUILTIN\Administrators"
                // splits into two parts and yields "Administrators". A value with no backslash, or
                // with more than one, is kept whole.
                string sGroup = string.Empty;
                if (m_sAdminstratorsGroup == null) {
                    SecurityIdentifier sidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, (SecurityIdentifier)null);
                    NTAccount administratorsGroup = (NTAccount)sidAdmin.Translate(typeof(NTAccount));
                    string sAdminGroupName = administratorsGroup.Value;
                    char[] separators = new char[] { '\\' };
                    string[] parts = sAdminGroupName.Split(separators);
                    if (parts.Length == 2) {
                        // this has domain name
                        sAdminGroupName = parts[1];
                    }
                    m_sAdminstratorsGroup = sAdminGroupName;
                    sGroup = m_sAdminstratorsGroup;
                }
                else {
                    sGroup = m_sAdminstratorsGroup;
                }
                return sGroup;
            }
        }

        [ComVisible(false)]
        public static string GuestsGroup
        {
            get
            {
                // Uses the same translation and prefix stripping as AdministratorsGroup, but
                // computes the name on every read without caching.
                SecurityIdentifier sidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, (SecurityIdentifier)null);
                NTAccount guestsGroup = (NTAccount)sidAdmin.Translate(typeof(NTAccount));
                string sGuestsGroupName = guestsGroup.Value;
                char[] separators = new char[] { '\\' };
                string[] parts = sGuestsGroupName.Split(separators);
                if (parts.Length == 2)
                {
                    // this has domain name
                    sGuestsGroupName = parts[1];
                }
                return sGuestsGroupName;
            }
        }

        [ComVisible(false)]
        public static CPTWindowsUser CurrentUser
        {
            get {
                // Built once from WindowsIdentity.GetCurrent through
                // CPTUser.CreateWindowsUserObject; the anonymous flag and error text it returns
                // are discarded.
                if (m_CurrentUser == null) {
                    // The WindowsIdentity class provides methods used for retrieving information about the account/role associated with the current user.
                    WindowsIdentity currentId = WindowsIdentity.GetCurrent();
                    bool bAnonymous = false;
                    string sErrMsg = string.Empty;
                    m_CurrentUser = CPTUser.CreateWindowsUserObject(currentId, out bAnonymous, out sErrMsg);
                }
                return m_CurrentUser;
            }
        }

        public static CPTWindowsUser CPTWindowsUserWithEmptyPassword
            (string sDomainName, string sUsername)
        {
            // Logon type 2 and provider 0 are the Win32 LOGON32_LOGON_INTERACTIVE and
            // LOGON32_PROVIDER_DEFAULT values for LogonUser.
            return CPTWindowsUserWithEmptyPassword(sDomainName, sUsername,
                2u, 0u);
        }

        public static CPTWindowsUser CPTWindowsUserWithEmptyPassword
            (string sDomainName, string sUsername,
            uint dwLogonType, uint dwLogonProvider)
        {
            SecureString secEmptyPassword = new SecureString(); secEmptyPassword.Clear(); secEmptyPassword.MakeReadOnly();
            CPTWindowsUser result = new CPTWindowsUser(sDomainName, sUsername, secEmptyPassword, dwLogonType, dwLogonProvider);
            // The constructor copied the password into m_secPassword, so disposing this temporary
            // does not affect the new object.
            secEmptyPassword.Dispose();
            return result;
        }

        /// <summary>
        /// Uses the same default logon type 2 and provider 0 as CPTWindowsUserWithEmptyPassword.
        /// </summary>
        public CPTWindowsUser(string sDomainName, string sUsername, SecureString secPassword)
            : this(sDomainName, sUsername, secPassword, 2u, 0u)
        {
        }

        /// <summary>
        /// Stores the domain, the name and a copy of the password as read-only SecureStrings, then
        /// logs on. On success it builds the identity objects and the SID from the new token. A
        /// failed logon throws ChpqException carrying the last Win32 error code as text. Other
        /// exceptions are wrapped in a ChpqException, and a ChpqException passes through unchanged.
        /// secPassword must not be null, since it is copied first.
        /// </summary>
        public CPTWindowsUser(string sDomainName, string sUsername, SecureString secPassword, uint dwLogonType, uint dwLogonProvider)
        {
            // Set up the security data
            this.m_secNtDomain = new SecureString();
            CPTConvert.StringToSecureString(sDomainName, ref this.m_secNtDomain);
            this.m_secNtDomain.MakeReadOnly();

            this.m_secName= new SecureString();
            CPTConvert.StringToSecureString(sUsername, ref this.m_secName);
            this.m_secName.MakeReadOnly();

            this.m_secPassword = secPassword.Copy();
            this.m_secPassword.MakeReadOnly();

            string sTempName = string.Empty;
            IntPtr hToken = IntPtr.Zero;
            IntPtr pszPasswd = IntPtr.Zero;
            bool bOk = false;

            // Get the password's pointer...  DO NOT FORGET TO FREE IT UP!!!
            pszPasswd = Marshal.SecureStringToGlobalAllocUnicode(secPassword);
            // The unmanaged buffer holds the password as plain Unicode, and the finally block
            // zeroes and frees it whether the logon succeeds or throws.
            if (pszPasswd != IntPtr.Zero) {
                try {
                    // Call win32 boolean LogonUserW API
                    bOk = ChpqPlatformSDKFun.LogonUser(sUsername, sDomainName, pszPasswd, dwLogonType, dwLogonProvider, out hToken);
                    if (bOk) {
                        // Now we have the token- get the other information that we need
                        this.m_hToken = hToken;
                        m_winId = new WindowsIdentity(this.m_hToken);
                        m_winUser = new WindowsPrincipal(m_winId);
                        m_winAccount = (NTAccount)m_winId.User.Translate(typeof(NTAccount));

                        // Overwrites the local sUsername and sDomainName with the account's own
                        // values and pushes domain, name and SID into the base properties;
                        // afterwards only the SID string is used, for m_secSid.
                        GetUserInformation(out sUsername, out sDomainName, out sTempName);
                        m_secSid = new SecureString();
                        CPTConvert.StringToSecureString(sTempName, ref m_secSid);
                        m_secSid.MakeReadOnly();
                    }
                    else {
                        throw new ChpqException(ChpqPlatformSDKFun.GetLastError().ToString());
                    }
                }
                catch (ChpqException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new ChpqException("Error constructing CPTWindowsUser object instance.", e);
                }
                finally {
                    // Clear and then free the data
                    hToken = IntPtr.Zero;
                    if (pszPasswd != IntPtr.Zero) {
                        Marshal.ZeroFreeGlobalAllocUnicode(pszPasswd);
                        pszPasswd = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps an identity the caller already holds, without a logon, so m_hToken stays zero and
        /// Dispose closes no handle. Dispose still disposes this identity, so the caller should not
        /// keep using it afterwards.
        /// </summary>
        public CPTWindowsUser(WindowsIdentity id)
        {
            m_winId = id;
            m_winUser = new WindowsPrincipal(m_winId);
            m_winAccount = (NTAccount)m_winId.User.Translate(typeof(NTAccount));

            bool bIsLogin = true;
            char ch;
            // Splits Identity.Name at backslashes: characters before the first one go to the
            // domain, and every later non-backslash character goes to the name. For example,
            // "PC1\alice" gives "PC1" and "alice", and "A\B\C" gives "A" and "BC". A name without
            // a backslash goes wholly into the domain. AppendChar requires the base fields to be
            // non-null, writable SecureStrings here.
            for (int i = 0; i < m_winUser.Identity.Name.Length; i++)
            {
                ch = m_winUser.Identity.Name[i];
                if (ch == '\\')
                {
                    bIsLogin = false;
                }
                else if (bIsLogin)
                {
                    this.m_secNtDomain.AppendChar(ch);
                }
                else
                {
                    this.m_secName.AppendChar(ch);
                }
            }
            m_secName.MakeReadOnly();
            m_secNtDomain.MakeReadOnly();

            string sUsername = string.Empty;
            string sDomainName = string.Empty;
            string sSid1 = string.Empty;
            // Only the SID output is used here; the call also replaces the base domain and name
            // with the values split from the NTAccount.
            GetUserInformation(out sUsername, out sDomainName, out sSid1);
            this.m_secSid = new SecureString();
            CPTConvert.StringToSecureString(sSid1, ref this.m_secSid);
            this.m_secSid.MakeReadOnly();
        }

        [ComVisible(false)]
        public bool IsUser(WellKnownSidType sidType, SecurityIdentifier domainSid)
        {
            // A null domainSid is accepted for built-in SIDs such as BuiltinAdministratorsSid,
            // which is how IsAdmin, IsLimited and IsGuest call this.
            SecurityIdentifier sid = new SecurityIdentifier(sidType, domainSid);
            return IsUser(sid);
        }

        [ComVisible(false)]
        public bool IsUser(int iRid)
        {
            // Matches a relative identifier, such as 544, the built-in Administrators alias RID
            // that IsAdmin checks.
            return m_winUser.IsInRole(iRid);
        }
        [ComVisible(false)]
        public bool IsUser(SecurityIdentifier sid)
        {
            return m_winUser.IsInRole(sid);
        }

        [ComVisible(false)]
        public bool IsAdmin
        {
            get
            {
                // Tries the checks in order and stops at the first that succeeds. First come the
                // stored Windows role and the system account. Then, under impersonation, it checks
                // the Administrators SID, the translated group name,
                // WindowsBuiltInRole.Administrator and RID 544. Only a role that is still Invalid
                // gets one more TrySetWindowsRole call, whose exceptions are ignored.
                bool bIsAdmin = false;
                // first check our windows role. If it says that this user is an admin, believe it.
                if (m_eWindowsRole == enUserType.Admin) {
                    return true;
                }

                // Second, if this user is the system user, return true.
                if (m_winId.IsSystem)
                    return true;

                WindowsImpersonationContext impersonatedUser = null;

                // If impersonation fails, the checks still run without it, and the finally block
                // has nothing to undo.
                try {
                    impersonatedUser = m_winId.Impersonate();
                }
                catch {
                    impersonatedUser = null;
                }

                try {
                // Get the administrators group SecurityIdentifier
                bIsAdmin = IsUser(WellKnownSidType.BuiltinAdministratorsSid, null);

                if (!bIsAdmin)
                {
                    // try the builtin administrators group name
                    bIsAdmin = IsUser(AdministratorsGroup);
                    if (!bIsAdmin) {
                        //try the WindowsBuiltInRole.Administrator user
                        bIsAdmin = IsUser(WindowsBuiltInRole.Administrator);
                        if (!bIsAdmin) {
                            //try the builtin administrators alias RID
                            bIsAdmin = IsUser(544);
                            if (!bIsAdmin)
                            {
                                // still not admin, if this user's windows role is invalid (new user)
                                // try to set our windows role (one more time)
                                if (!bIsAdmin && m_eWindowsRole == enUserType.Invalid)
                                {
                                    try {
                                        TrySetWindowsRole();
                                    }
                                    catch {//supress exception
                                    }
                                    //if our user is now WindowsRole.Admin, make it so
                                    if (m_eWindowsRole == enUserType.Admin) {
                                        bIsAdmin = true;
                                    }
                                }
                            }
                        }
                    }
                }
                }
                finally {
                    // Undo restores the thread's own identity before the context is disposed, on
                    // normal and exception exits alike.
                    if (impersonatedUser != null) {
                        impersonatedUser.Undo();
                        impersonatedUser.Dispose();
                    }
                }
                return bIsAdmin;
            }
        }

        [ComVisible(false)]
        public bool IsLimited
        {
            get
            {
                // True only for a member of built-in Users who is not an admin; a user outside
                // that group returns false even without admin rights.
                bool bIsLimited = false;
                bool bIsUser = IsUser(WellKnownSidType.BuiltinUsersSid, (SecurityIdentifier)null);
                if (bIsUser) {
                    bIsLimited = !IsAdmin;
                }
                return bIsLimited;
            }
        }

        [ComVisible(false)]
        public bool IsGuest
        {
            get
            {
                // Uses the same pattern for built-in Guests: a guest who is also an admin returns
                // false.
                bool bIsGuest= false;
                bool bIsUser = IsUser(WellKnownSidType.BuiltinGuestsSid, (SecurityIdentifier)null);
                if (bIsUser) {
                    bIsGuest = !IsAdmin;
                }
                return bIsGuest;
            }
        }

        [ComVisible(false)]
        public bool IsUser(string sGroup)
        {
            // The lookup is by group name, so it needs the localized name that AdministratorsGroup
            // returns.
            return m_winUser.IsInRole(sGroup);
        }

        [ComVisible(false)]
        public bool IsUser(WindowsBuiltInRole role)
        {
            return m_winUser.IsInRole(role);
        }

        [ComVisible(false)]
        public bool GetUserInformation(out string sUsername, out string sDomainName, out string sSid)
        {
            // Splits the stored NTAccount value into domain and user: "CORP\bob" gives "CORP" and
            // "bob". A value with no backslash, or with more than one, is returned whole as the
            // user name, with Environment.MachineName as the domain. Returns false with all three
            // outputs empty when m_winAccount is null, as it is after Dispose.
            bool bStatus = true;
            string sTokenUsername = string.Empty;
            string sTokenDomainName = string.Empty;
            string sTempSid = string.Empty;
            if (m_winAccount != (NTAccount)null) {
                bStatus = true;
                sTempSid = m_winId.User.Value;
                //
                // this string has a '\'
                // if it comes with a trailing '\' don't really like it
                //
                string[] tokens = null;
                char[] separators = new char[] { '\\' };
                tokens = m_winAccount.Value.Split(separators);
                if (tokens.Length == 2) {
                    // this has domain name
                    sTokenDomainName = tokens[0];
                    sTokenUsername = tokens[1];
                }
                else {
                    //return domain name if not already done
                    if (tokens.Length >= 1) {
                        sTokenUsername = m_winAccount.Value;
                    }
                    else {
                        bStatus = false;
                        sTokenUsername = string.Empty;
                    }
                    sTokenDomainName = Environment.MachineName;
                }
            }
            else {
                sTokenUsername = string.Empty;
                sTokenDomainName = string.Empty;
                sTempSid = string.Empty;
                bStatus = false;
            }
            sSid = sTempSid;
            sUsername = sTokenUsername;
            sDomainName = sTokenDomainName;
            SecureString secTemp = null;
            // On success each value goes into a temporary read-only SecureString, which is
            // assigned to the base property and then disposed straight away.
            if (bStatus) {
                // save the pieces of information in the object
                secTemp = new SecureString();
                CPTConvert.StringToSecureString(sDomainName, ref secTemp);
                secTemp.MakeReadOnly();
                this.NtDomain = secTemp;
                secTemp.Dispose(); secTemp = null;

                secTemp = new SecureString();
                CPTConvert.StringToSecureString(sUsername, ref secTemp);
                secTemp.MakeReadOnly();
                this.Name = secTemp;
                secTemp.Dispose(); secTemp = null;

                secTemp = new SecureString();
                CPTConvert.StringToSecureString(sSid, ref secTemp);
                secTemp.MakeReadOnly();
                this.SidSecure = secTemp;
                secTemp.Dispose(); secTemp = null;
            }
            return bStatus;
        }
        [ComVisible(false)]
        public string Username
        {
            get {
                // Recomputes the value from the NTAccount on every read. On failure the outputs
                // are empty, so the thrown ChpqException carries an empty message.
                string sUsername = string.Empty;
                string sDomainName = string.Empty;
                string sSid = string.Empty;
                bool bStatus = GetUserInformation(out sUsername, out sDomainName, out sSid);
                if (!bStatus) {
                    throw new ChpqException(sUsername);
                }
                return sUsername;
            }
        }

        [ComVisible(false)]
        public string DomainName
        {
            get {
                // Uses the same recompute-and-throw pattern as Username, returning the domain
                // part.
                string Username = string.Empty;
                string DomainName = string.Empty;
                string Sid = string.Empty;
                bool bStatus = GetUserInformation(out Username, out DomainName, out Sid);
                if (!bStatus) {
                    throw new ChpqException(DomainName);
                }
                return DomainName;
            }
        }

        [ComVisible(false)]
        public string Sid
        {
            get {
                // Uses the same pattern, returning the SID string taken from the identity's User
                // value.
                string Username = string.Empty;
                string DomainName = string.Empty;
                string Sid = string.Empty;
                bool bStatus = GetUserInformation(out Username, out DomainName, out Sid);
                if (!bStatus) {
                    throw new ChpqException(Sid);
                }
                return Sid;
            }
        }

        [ComVisible(false)]
        public override void Dispose()
        {
            // Releases this class's resources, suppresses finalization, and then lets
            // base.Dispose(true) release CPTUser's resources.
            Dispose(true);
            GC.SuppressFinalize(this);
            base.Dispose(true);
        }

        [ComVisible(false)]
        protected override void Dispose(bool bDisposing)
        {
            // The body runs once; later calls only set m_bDisposed again. Errors from CloseHandle
            // are swallowed, so the remaining references are still released and the identity and
            // password copy are still disposed.
            if (m_bDisposed == false) {
                if (bDisposing) {
                    if (m_hToken != IntPtr.Zero) {
                        //free all memory in use
                        try {
                            ChpqPlatformSDKFun.CloseHandle(m_hToken);
                        }
                        catch {
                            // no need to do anything, since we are disposing.
                        }
                    }
                    m_hToken = IntPtr.Zero;
                    m_winAccount = null;
                    m_winUser = null;
                    if (m_winId != null) {
                        m_winId.Dispose();
                    }
                    m_winId = null;
                    if (m_secPassword != null) {
                        m_secPassword.Dispose();
                    }
                }

                // Keep this block anyway...
                // No unmanaged resources here.
            }
            m_bDisposed = true;
        }

        [ComVisible(false)]
        ~CPTWindowsUser()
        {
            // Runs the same managed cleanup as Dispose by passing true, then lets the base class
            // clean up with false.
            Dispose(true);
            base.Dispose(false);
        }
        static CPTWindowsUser()
        {
        }
    }
}
