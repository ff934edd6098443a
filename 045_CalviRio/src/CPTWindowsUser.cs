using System;
using System.Security;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace CalviRio
{
    /// <summary>
    /// Provides data and behavior for any local or domain user on a Windows operating system.
    /// </summary>
    [ComVisible(false)]
    public class CPTWindowsUser : CPTUser, IDisposable
    {
        #region Members
        #region Local
        /// <summary>
        /// Set only by the logon and WindowsIdentity constructors; Dispose disposes it and sets it
        /// to null, after which the getters below throw on dereference.
        /// </summary>
        private WindowsIdentity m_winId = null;
        private WindowsPrincipal m_winUser = null;
        private NTAccount m_winAccount = null;
        protected static string m_sAdminstratorsGroup;
        #endregion
        #region Protected & Private
        protected static CPTWindowsUser m_CurrentUser;
        #endregion
        #region Getter & Setters Public & Private
        /// <summary>
        /// Windows Identity
        /// </summary>
        [ComVisible(false)]
        public WindowsIdentity WindowsIdentityValue
        {
            get
            {
                // A new identity is built from the token on each get, so the caller owns and must
                // dispose the returned object; disposing it leaves m_winId untouched.
                WindowsIdentity wi = new WindowsIdentity(m_winId.Token);
                return wi;
            }
        }
        /// <summary>
        /// Windows Principal
        /// </summary>
        [ComVisible(false)]
        public WindowsPrincipal WindowsPrincipalValue
        {
            get
            {
                return new WindowsPrincipal(m_winId);
            }
        }
        /// <summary>
        /// WindowsAccount
        /// </summary>
        [ComVisible(false)]
        public NTAccount NTAccountValue
        {
            get
            {
                // A throwaway identity is built here too; it is not disposed, and the translation
                // runs on every get rather than reusing m_winAccount.
                WindowsIdentity wi = new WindowsIdentity(m_winId.Token);
                NTAccount wiAccount = (NTAccount)wi.User.Translate(typeof(NTAccount));
                return wiAccount;
            }
        }
        /// <summary>
        /// Returns the current Windows Administrator's group name.
        /// </summary>
        [ComVisible(false)]
        public static string AdministratorsGroup
        {
            get
            {
                string sRetVal = string.Empty;

                // Cached after the first lookup and shared by all instances; a null cache means no
                // lookup has succeeded yet.
                if (m_sAdminstratorsGroup == null)
                {
                    // The name is resolved from the well-known SID so the result follows the
                    // system's language rather than a fixed English name.
                    SecurityIdentifier siAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    NTAccount nta = (NTAccount)siAdmins.Translate(typeof(NTAccount));
                    string sb = nta.Value;

                    // Translate returns "DOMAIN\Group"; only a two-part split keeps the group
                    // part, otherwise the whole value is kept as it is.
                    string[] aStr = sb.Split(new char[] { '\\' });
                    if (aStr.Length == 2)
                    {
                        sb = aStr[1];
                    }
                    m_sAdminstratorsGroup = sb;
                    sRetVal = m_sAdminstratorsGroup;
                }
                else
                {
                    sRetVal = m_sAdminstratorsGroup;
                }

                return sRetVal;
            }
        }
        /// <summary>
        /// Returns the current Windows Guest's group name.
        /// </summary>
        [ComVisible(false)]
        public static string GuestsGroup
        {
            get
            {
                // Unlike AdministratorsGroup, this is not cached, so each get repeats the SID
                // translation.
                SecurityIdentifier siGuests = new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null);
                NTAccount nta = (NTAccount)siGuests.Translate(typeof(NTAccount));
                string sb = nta.Value;
                string[] aStr = sb.Split(new char[] { '\\' });
                if (aStr.Length == 2)
                {
                    sb = aStr[1];
                }
                return sb;
            }
        }
        /// <summary>
        /// Returns the current Windows User.
        /// </summary>
        [ComVisible(false)]
        public static CPTWindowsUser CurrentUser
        {
            get
            {
                // Lazily created once per process; the check is not locked, so two threads racing
                // here may each create an object and the last write wins.
                if (m_CurrentUser == null)
                {
                    WindowsIdentity wi = WindowsIdentity.GetCurrent();
                    string sSQLID = string.Empty;
                    bool bIsWebID = false;
                    m_CurrentUser = CPTUser.CreateWindowsUserObject(wi, out bIsWebID, out sSQLID);
                }
                return m_CurrentUser;
            }
        }
        #endregion
        #endregion
        #region Constructor(s)
        /// <summary>
        /// Creates an instance of a windows user with an 
        /// empty password for a user that  is logged on.
        /// This object instance will not have the ability to
        /// impersonate users in debug mode (since no valid handle exists).
        /// </summary>
        /// <param name="sDomainName"></param>
        /// <param name="sUsername"></param>
        /// <returns></returns>
        public static CPTWindowsUser CPTWindowsUserWithEmptyPassword(string sDomainName, string sUsername)
        {
            // Logon type 2 is passed as a plain number here and in the three-argument constructor;
            // keep the two in step if it changes.
            return CPTWindowsUserWithEmptyPassword(sDomainName, sUsername, 2u, 
                DradevioPlatformSDKFun.LOGON32_PROVIDER_DEFAULT);
        }
        public static CPTWindowsUser CPTWindowsUserWithEmptyPassword(string sDomainName, string sUsername, uint dwLogonType, uint dwLogonProvider)
        {
            // The empty password is copied by the constructor, so disposing this string afterwards
            // leaves the new user's copy intact.
            SecureString ssEmpty = new SecureString();
            ssEmpty.Clear();
            ssEmpty.MakeReadOnly();
            CPTWindowsUser user = new CPTWindowsUser(sDomainName, sUsername, ssEmpty, dwLogonType, dwLogonProvider);
            ssEmpty.Dispose();
            return user;
        }
        /// <summary>
        /// Creates a new instance of a DRADEVIO Windows user and does validation
        /// on construciton to assert that the <paramref name="sUsername"/> parameter
        /// refers to a valid <paramref name="sDomainName"/>.
        /// </summary>
        /// <param name="sDomainName">
        /// The Windows NT \ Windows 2000 \ Windows 2003 domain 
        /// to validate against.
        /// </param>
        /// <param name="sUsername">A valid Windows NT \ Windows 2000 \ Windows 2003 username.</param>
        /// <param name="secPassword">
        /// A secure string that contains a valid Windows NT \ Windows 2000 \ Windows 2003 password
        /// corresponding to the username and domain name, or that is an empty string.
        /// </param>
        /// <exception cref="DradevioException">
        /// On encountering an error while constructing this 
        /// instance of the object.
        /// </exception>
        public CPTWindowsUser(string sDomainName, string sUsername, SecureString secPassword)
            : this(sDomainName, sUsername, secPassword, 2u, DradevioPlatformSDKFun.LOGON32_PROVIDER_DEFAULT)
        {
        }
        /// <summary>
        /// Holds the token from LogonUser; Dispose closes it. IntPtr.Zero means no token is owned.
        /// </summary>
        private IntPtr m_hToken = IntPtr.Zero;
        public CPTWindowsUser(string sDomainName, string sUsername, SecureString secPassword, uint dwLogonType, uint dwLogonProvider)
        {
            // Name and domain are stored before logon, so they hold the caller's input even if
            // logon then throws.
            this.m_secNtDomain = new SecureString();
            CPTConvert.StringToSecureString(sDomainName, ref m_secNtDomain);
            this.m_secNtDomain.MakeReadOnly();
            this.m_secName = new SecureString();
            CPTConvert.StringToSecureString(sUsername, ref m_secName);
            this.m_secName.MakeReadOnly();
            // Copy so that the caller may dispose its own SecureString without touching this
            // object's password.
            this.m_secPassword = secPassword.Copy();
            this.m_secPassword.MakeReadOnly();

            string sNT = string.Empty;
            IntPtr hPw = IntPtr.Zero;
            IntPtr hToken1 = IntPtr.Zero;
            bool bLogon = false;

            // The unmanaged plain-text copy must be freed with ZeroFreeGlobalAllocUnicode, which
            // the finally block does on every path.
            hPw = Marshal.SecureStringToGlobalAllocUnicode(secPassword);
            if (hPw != IntPtr.Zero)
            {
                try
                {
                    // LogonUser takes a pointer to the password so that no managed string copy of
                    // the clear text is created.
                    bLogon = DradevioPlatformSDKFun.LogonUser(sUsername, sDomainName, hPw, dwLogonType /*type*/, dwLogonProvider /*provider*/, out hToken1);
                    if (bLogon)
                    {
                        m_hToken = hToken1;
                        m_winId = new WindowsIdentity(m_hToken);
                        m_winUser = new WindowsPrincipal(m_winId);
                        m_winAccount = (NTAccount)m_winId.User.Translate(typeof(NTAccount));
                        // Rewrites name, domain and SID from the account Windows resolved, which
                        // may differ in form from what the caller passed.
                        GetUserInformation(out sUsername, out sDomainName, out sNT);
                        this.m_secSid = new SecureString();
                        CPTConvert.StringToSecureString(sNT, ref this.m_secSid);
                        m_secSid.MakeReadOnly();
                    }
                    else
                    {
                        // Win32 error code reported as text, e.g. "1326"; callers receive it only
                        // as the exception message.
                        throw new DradevioException(DradevioPlatformSDKFun.GetLastError().ToString());
                    }
                }
                catch (DradevioException)
                {
                    // Rethrown as is so the error-code message is not wrapped by the general
                    // handler below.
                    throw;
                }
                catch (Exception x)
                {
                    throw new DradevioException("Error constructing CPTWindowsUser object instance.", x);
                }
                finally
                {
                    // Only the local is cleared; the token itself stays owned through m_hToken.
                    hToken1 = IntPtr.Zero;
                    if (hPw != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(hPw);
                        hPw = IntPtr.Zero;
                    }
                }
            }
        }
        /// <summary>
        /// Create a new instance of a windows user from a Windows Identity.
        /// This object instance will not have the ability to impersonate 
        /// users in debug mode (since no valid handle exists).
        /// </summary>
        /// <param name="id">A valid windows identity object.</param>
        /// <exception cref="DradevioException">
        /// On encountering an error while constructing this instance of 
        /// the object.
        /// </exception>
        public CPTWindowsUser(WindowsIdentity id)
        {
            // The identity is kept by reference, not copied; Dispose on this object disposes the
            // caller's identity as well.
            this.m_winId = id;
            this.m_winUser = new WindowsPrincipal(m_winId);
            this.m_winAccount = (NTAccount)m_winId.User.Translate(typeof(NTAccount));

            bool bSwitched = true;
            char chRead;

            string sDomainName = string.Empty;
            string sUsername = string.Empty;
            string sSid = string.Empty;

            string sRead = this.m_winUser.Identity.Name;
            for (int i = 0; i < sRead.Length; i++)
            {
                chRead = sRead[i];
                if (chRead == '\\')
                {
                    bSwitched = false;
                }
                else if (bSwitched == true)
                {

                    // Appends to m_secNtDomain and m_secName as they stand; they are not created
                    // in this constructor.
                    m_secNtDomain.AppendChar(chRead);
                }
                else
                {
                    m_secName.AppendChar(chRead);
                }
            }
            m_secName.MakeReadOnly();
            m_secNtDomain.MakeReadOnly();
            // GetUserInformation then replaces the name and domain parsed above through the
            // NtDomain and Name setters.
            this.GetUserInformation(out sUsername, out sDomainName, out sSid);
            this.m_secSid = new SecureString();
            CPTConvert.StringToSecureString(sSid, ref this.m_secSid);
            m_secSid.MakeReadOnly();
        }
        #endregion
        #region Public method(s)
        /// <summary>
        /// Determine if this account is a member of the specified well-known SID.
        /// </summary>
        [ComVisible(false)]
        public bool IsUser(WellKnownSidType sidType, SecurityIdentifier domainSid)
        {
            SecurityIdentifier sid = new SecurityIdentifier(sidType, domainSid);
            return IsUser(sid);
        }
        /// <summary>
        /// Determine if this account has the specified Windows user RID.  
        /// </summary>
        /// <returns>True if the windows user has the specified role, false if not.</returns>
        [ComVisible(false)]
        public bool IsUser(int iRid)
        {
            return this.m_winUser.IsInRole(iRid);
        }
        /// <summary>
        /// Determine if this account is a member of the specified Windows SID.
        /// </summary>
        /// <param name="sid">The windows SID to determine of this account is a member of.</param>
        [ComVisible(false)]
        public bool IsUser(SecurityIdentifier sid)
        {
            return this.m_winUser.IsInRole(sid);
        }
        /// <summary>
        /// Determine if this account is a Windows administrator group.
        /// </summary>
        [ComVisible(false)]
        public bool IsAdmin
        {
            get
            {
                bool bRet = false;
                // A role already set to Admin short-cuts the group checks; LocalSystem is also
                // treated as administrator.
                if (this.m_eWindowsRole == enUserType.Admin)
                {
                    bRet = true;
                }
                else if (this.m_winId.IsSystem == true)
                {
                    bRet = true;
                }
                else
                {
                    WindowsImpersonationContext ctx = null;

                    // Impersonation is tried but not required; if it throws, the checks run
                    // without it and ctx stays null so no Undo is attempted.
                    try
                    {
                        ctx = this.m_winId.Impersonate();
                    }
                    catch
                    {
                        ctx = null;
                    }
                    // Four checks are tried in turn, the first true one wins: the builtin
                    // Administrators SID, the localized group name, the built-in role, and RID
                    // 544.
                    bRet = this.IsUser(WellKnownSidType.BuiltinAdministratorsSid, null);
                    if (!bRet)
                    {
                        bRet = this.IsUser(AdministratorsGroup);
                        if (!bRet)
                        {
                            bRet = this.IsUser(WindowsBuiltInRole.Administrator);
                            if (!bRet)
                            {
                                bRet = this.IsUser(544);
                            }
                        }
                    }
                    // Undo is reached only when no check throws; an exception in between leaves
                    // the impersonation active.
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
                return bRet;
            }
        }
        /// <summary>
        /// Determines if this account is only a windows limited user.
        /// </summary>
        [ComVisible(false)]
        public bool IsLimited
        {
            get
            {
                // Administrators are excluded so that a user in both Users and Administrators
                // counts as admin, not limited.
                bool bRet = this.IsUser(WellKnownSidType.BuiltinUsersSid, null) && !this.IsAdmin;
                return bRet;
            }
        }
        /// <summary>
        /// Determines if this account is a guest user.
        /// </summary>
        [ComVisible(false)]
        public bool IsGuest
        {
            get
            {
                bool bRet = this.IsUser(WellKnownSidType.BuiltinGuestsSid, null) && !this.IsAdmin;
                return bRet;
            }
        }
        /// <summary>
        /// Determine if this account is a member of the specified windows group.
        /// </summary>
        [ComVisible(false)]
        public bool IsUser(string sGroup)
        {
            return this.m_winUser.IsInRole(sGroup);
        }
        /// <summary>
        /// Determine if this account is  Windows built-in role.
        /// </summary>
        [ComVisible(false)]
        public bool IsUser(WindowsBuiltInRole role)
        {
            return this.m_winUser.IsInRole(role);
        }
        /// <summary>
        /// Extracts user-information from the windows identity or username.
        /// </summary>
        /// <returns>
        /// True if user information was successfully extracted, false otherwise.
        /// </returns>
        [ComVisible(false)]
        public bool GetUserInformation(out string sUsername, out string sDomainName, out string sSid)
        {
            bool bRetVal = false;

            // m_winAccount is null once disposed, and for a failed logon; then all three outputs
            // are empty and false is returned.
            if (m_winAccount != null)
            {
                bRetVal = true;
                sSid = m_winId.User.Value;

                string[] aStr = null;
                aStr = m_winAccount.Value.Split(new char[] { '\\' });
                if (aStr.Length == 2)
                {
                    sDomainName = aStr[0];
                    sUsername = aStr[1];
                }
                else
                {
                    if (aStr.Length >= 1)
                    {
                        sUsername = m_winAccount.Value;
                    }
                    else
                    {
                       bRetVal = false;
                       sUsername = string.Empty;
                    }
                    sDomainName = System.Environment.MachineName;
                }
            }
            else
            {
                sUsername = string.Empty;
                sDomainName = string.Empty;
                sSid = string.Empty;
                bRetVal = false;
            }
            if (bRetVal)
            {
                // Each temporary is disposed right after it is assigned, so these setters must
                // keep their own copy rather than the reference.
                SecureString ssDomain = new SecureString();
                CPTConvert.StringToSecureString(sDomainName, ref ssDomain);
                ssDomain.MakeReadOnly();
                this.NtDomain = ssDomain;
                ssDomain.Dispose();
                ssDomain = null;
                SecureString ssUser = new SecureString();
                CPTConvert.StringToSecureString(sUsername, ref ssUser);
                ssUser.MakeReadOnly();
                this.Name = ssUser;
                ssUser.Dispose();
                ssUser = null;
                SecureString ssSid = new SecureString();
                CPTConvert.StringToSecureString(sSid, ref ssSid);
                ssSid.MakeReadOnly();
                this.SidSecure = ssSid;
                ssSid.Dispose();
                ssSid = null;
            }
            return bRetVal;
        }
        /// <summary>
        /// Returns the (processed) username that corresponds to the windows user identity.
        /// </summary>
        [ComVisible(false)]
        public string Username
        {
            get
            {
                string sUserName = string.Empty;
                string sDomainName = string.Empty;
                string sSid = string.Empty;
                bool bRetVal = GetUserInformation(out sUserName, out sDomainName, out sSid);
                if (!bRetVal)
                {
                    // On failure the message is the empty user name, so the exception carries no
                    // detail.
                    throw new DradevioException(sUserName);
                }
                else
                {
                    return sUserName;
                }
            }
        }
        /// <summary>
        /// Returns the (processed) domain name that corresponds to the windows user identity.
        /// </summary>
        [ComVisible(false)]
        public string DomainName
        {
            get
            {
                string sUserName = string.Empty;
                string sDomainName = string.Empty;
                string sSid = string.Empty;
                bool bRetVal = GetUserInformation(out sUserName, out sDomainName, out sSid);
                if (!bRetVal)
                {
                    throw new DradevioException(sDomainName);
                }
                else
                {
                    return sDomainName;
                }
            }
        }
        /// <summary>
        /// Returns the (processed) SID that corresponds to the windows user identity.
        /// </summary>
        [ComVisible(false)]
        public string Sid
        {
            get
            {
                string sUserName = string.Empty;
                string sDomainName = string.Empty;
                string sSid = string.Empty;
                bool bRetVal = GetUserInformation(out sUserName, out sDomainName, out sSid);
                if (!bRetVal)
                {
                    throw new DradevioException(sSid);
                }
                else
                {
                    return sSid;
                }
            }
        }
        [ComVisible(false)]
        public override void Dispose()
        {
            // Disposes this class's state and then the base class's; SuppressFinalize prevents the
            // finalizer from running it again.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            base.Dispose(true);
        }
        #endregion

        #region Protected & Private Method(s)
        [ComVisible(false)]
        protected override void Dispose(bool bDisposing)
        {
            // m_bDisposed is set even when bDisposing is false, so a later call with true finds it
            // set and does nothing.
            if (!this.m_bDisposed)
            {
                if (bDisposing)
                {
                    if (m_hToken != IntPtr.Zero)
                    {
                        try
                        {
                            // Exceptions from CloseHandle are swallowed so the rest of the cleanup
                            // always runs.
                            DradevioPlatformSDKFun.CloseHandle(m_hToken);
                        }
                        catch
                        {
                        }
                    }
                    m_hToken = IntPtr.Zero;
                    this.m_winAccount = null;
                    this.m_winUser = null;
                    if (this.m_winId != null)
                    {
                        m_winId.Dispose();
                    }
                    this.m_winId = null;

                }
            }
            this.m_bDisposed = true;
        }
        /// <summary>
        /// Finalizes this instance of the CPTWidnowsUser object.
        /// </summary>
        [ComVisible(false)]
        ~CPTWindowsUser()
        {
            // Passes true from the finalizer, so managed members such as m_winId are touched
            // during finalization.
            this.Dispose(true);
            base.Dispose(false);
        }
        #endregion
    }
}
