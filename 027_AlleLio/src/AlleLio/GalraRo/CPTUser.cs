/*
 * Holds one user's identity (SID, name, domain, full name and password) as sealed SecureString
 * copies, together with BIOS and Windows role values and a token list. Every constructor path runs
 * the parameterless constructor, which sets the AppDomain principal policy and throws a
 * SecurityException unless the current thread principal is authenticated. The static factories
 * catch that or any other exception and report it through bError and sError instead of throwing.
 * Init fills the fields from a WMI user account, and FullName is worked out lazily from the WinNT
 * directory or as a DOMAIN\name string. Dispose releases the secure strings, and a registry helper
 * reads a user's default keyboard layout.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.DirectoryServices;
using System.Management;
using System.Collections.Generic;
using Microsoft.Win32;
using AlleLio;
using AlleLio.GalraRo;
using AlleLio.GalraRo.WmiClassesStrongTyped;
using AlleLio.PTLog;
using System.Runtime.InteropServices;
using AlleLio.GalraRo.Xml;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Hidden from COM; CPTBiosUser derives from it and shares its protected fields and its
    /// m_bDisposed flag.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CPTUser : CPTObject, System.IDisposable
    {

        /// <summary>
        /// Set only by the constructors that take a dictionary; on every other path it stays null.
        /// </summary>
        protected Dictionary<SecureString, CWin32_UserAccount> m_DictAdmins ;

        /// <summary>
        /// Set by Dispose(bool) on both the disposing and the finalizer paths, so the release work
        /// runs at most once.
        /// </summary>
        protected bool m_bDisposed;


        /// <summary>
        /// Each of these three starts as an empty SecureString from the constructor, and its setter
        /// replaces it with a sealed copy.
        /// </summary>
        protected SecureString m_secSid;
        protected SecureString m_secName;
        protected SecureString m_secPassword;

        protected SecureString m_secNtDomain;
        /// <summary>
        /// Stays Invalid until a caller assigns NtDomainRole; nothing shown here derives it.
        /// </summary>
        protected enNtDomainRoleValue m_eNtDomainRole = enNtDomainRoleValue.Invalid;

        protected SecureString m_secFullName;

        /// <summary>
        /// Both roles start as Invalid; SetRolesFromMask in the BIOS subclass is what fills them.
        /// </summary>
        protected enUserType m_eBIOSRole = enUserType.Invalid;
        protected enUserType m_eWindowsRole = enUserType.Invalid;

        /// <summary>
        /// Created empty by the constructor. The Tokens getter hands out this same list, so callers
        /// add to and remove from it directly.
        /// </summary>
        protected List<CPTToken> m_listTokens;

        public SecureString Name
        {
            get
            {
                return this.m_secName;
            }
            // The setter seals a copy and keeps it, so the caller still owns the value it passed
            // and may dispose it, as Init does. A null value throws at Copy after the old string
            // has already been disposed, which leaves the field null.
            set
            {
                if (m_secName != null)
                {
                    m_secName.Dispose();
                    m_secName = null;
                }
                // Copying before MakeReadOnly keeps the caller's instance writable while the
                // stored one cannot be changed.
                m_secName = value.Copy();
                m_secName.MakeReadOnly();
            }
        }

        public SecureString SidSecure
        {
            get
            {
                return this.m_secSid;
            }
            set
            {
                if (m_secSid != null)
                {
                    m_secSid.Dispose();
                    m_secSid = null;
                }
                m_secSid = value.Copy();
                m_secSid.MakeReadOnly();
            }
        }

        public SecureString Password
        {
            get
            {
                return this.m_secPassword;
            }
            set
            {
                if (m_secPassword != null)
                {
                    m_secPassword.Dispose();
                    m_secPassword = null;
                }
                m_secPassword = value.Copy();
                m_secPassword.MakeReadOnly();
            }
        }

        public SecureString NtDomain
        {
            get
            {
                return m_secNtDomain;
            }
            set
            {
                if (m_secNtDomain != null)
                {
                    m_secNtDomain.Dispose();
                    m_secNtDomain = null;
                }
                m_secNtDomain = value.Copy();
                m_secNtDomain.MakeReadOnly();
            }
        }

        public enNtDomainRoleValue NtDomainRole
        {
            get
            {
                return this.m_eNtDomainRole;
            }
            set
            {
                this.m_eNtDomainRole = value;
            }
        }

        public SecureString FullName
        {
            get
            {
                // Resolution is lazy: when the full name is null or empty, SetFullName looks it
                // up. If that throws, for example when the directory lookup fails, a copy of Name
                // is used instead; that copy is not made read-only.
                if (m_secFullName == null || m_secFullName.Length == 0)
                {
                    try
                    {
                        SetFullName();
                    }
                    catch
                    {
                        m_secFullName = Name.Copy();
                    }
                }
                return m_secFullName;
            }
            set
            {
                if (m_secFullName != null)
                {
                    m_secFullName.Dispose();
                    m_secFullName = null;
                }
                m_secFullName = value.Copy();
                m_secFullName.MakeReadOnly();
            }
        }

        public enUserType BIOSRole
        {
            get
            {
                return m_eBIOSRole;
            }
            set
            {
                m_eBIOSRole = value;
            }
        }

        public enUserType WindowsRole
        {
            get
            {
                return m_eWindowsRole;
            }
            set
            {
                m_eWindowsRole = value;
            }
        }

        /// <summary>
        /// Always returns false and changes nothing. Init calls it and ignores the result.
        /// </summary>
        public Boolean TrySetWindowsRole()
        {
            return false;
        }

        public List<CPTToken> Tokens
        {
            get
            {
                return m_listTokens;
            }
        }

        /// <summary>
        /// This applies to the whole current AppDomain, not just the calling thread. The constructor
        /// and every factory call it first so that the principal check sees a WindowsPrincipal.
        /// </summary>
        public static void SetAppDomainPermission()
        {
            // Ensure that code running in this AppDomain has the Default principal

            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
        }

        #region Local Account Properties
        [ComVisible(false)]
        public string DefaultKeyboardLayout
        {
            // Turns the SID into a plain string and looks the layout up in the registry. An empty
            // SID gives an empty string.
            get
            {
                string sLocale = string.Empty;
                string sSid = string.Empty;
                sSid = new string(CPTConvert.SecureStringToUnicodeCharArray(SidSecure));
                sLocale = DefaultKeyboardLayoutForUser(sSid);
                return sLocale;
            }
        }

        /// <summary>
        /// This function checks for Keyboard Layout Preload of the user with
        /// the given sid and returns the first entry found. Since the Sid is
        /// required to extract the data, this function can return valid data for
        /// only logged off users.
        /// </summary>
        /// <param name="sSid"> the sid of the user whose key we are about to scan</param>
        /// <returns>the top most default keyboard layout entry</returns>
        [ComVisible(false)]
        protected static string DefaultKeyboardLayoutForUser(string sSid)
        {
            // Set when the SID is empty or no Preload key can be opened. It forces an empty
            // result, whatever was found before.
            bool bFail = false;
            string sKeyboardLayoutFound = String.Empty;
            string[] asLayoutEntries = null;
            string sLocale = String.Empty;
            object objSubstituteValue = null;

            string sDefaultPrimaryLocale = String.Empty;
            if (sSid != String.Empty)
            {
                // Reads HKEY_USERS\<sid>\Keyboard Layout\Preload. If the key is absent, for
                // example because that user's hive is not loaded, the .DEFAULT profile's key is
                // used instead.
                RegistryKey regKey = Microsoft.Win32.Registry.Users.OpenSubKey(sSid + @"\Keyboard Layout\Preload");

                if (regKey == null)
                {
                    regKey = Microsoft.Win32.Registry.Users.OpenSubKey((@".DEFAULT\Keyboard Layout\Preload"));
                }

                // Substitutes maps a Preload value to a replacement layout. It falls back to
                // .DEFAULT the same way, but unlike Preload it may be missing without causing
                // failure.
                RegistryKey regKeySubstitutes = Microsoft.Win32.Registry.Users.OpenSubKey(sSid + @"\Keyboard Layout\Substitutes");
                if (regKeySubstitutes == null)
                {
                    regKeySubstitutes = Microsoft.Win32.Registry.Users.OpenSubKey((@".DEFAULT\Keyboard Layout\Substitutes"));
                }

                if (regKey == null)
                {
                    bFail = true;
                }
                else
                {
                    asLayoutEntries = regKey.GetValueNames();
                    // Value names give positions. The entry named "1" wins at once; otherwise the
                    // last non-empty entry in enumeration order is kept. Example: Preload "2"=A
                    // and "1"=B, with Substitutes mapping B to C, returns C.
                    foreach (string sKey in asLayoutEntries)
                    {
                        sLocale = regKey.GetValue(sKey).ToString();
                        if(regKeySubstitutes != null)
                        {
                            objSubstituteValue = regKeySubstitutes.GetValue(sLocale);
                            if (objSubstituteValue != null)
                            {
                                sLocale = objSubstituteValue.ToString();
                            }
                        }
                        if ((sLocale != null) && (sLocale != string.Empty))
                        {
                            if (sKey == "1")
                            {
                                sDefaultPrimaryLocale = new string(sLocale.ToCharArray());
                                sKeyboardLayoutFound = sDefaultPrimaryLocale;
                                break;
                            }
                            else
                            {
                                sKeyboardLayoutFound = sLocale;
                            }
                        }
                    }
                    // The keys are closed only on this path, after the loop has run to its end or
                    // hit its break.
                    regKey.Close();
                    if (regKeySubstitutes != null)
                    {
                        regKeySubstitutes.Close();
                    }

                }
            }
            else
            {
                bFail = true;
            }

            if (bFail)
            {
                sKeyboardLayoutFound = string.Empty;
            }
            return sKeyboardLayoutFound;
        }

        /// <summary>
        /// Every factory sets the principal policy before constructing, so the authentication check
        /// in the constructor sees a Windows principal. Every exception is caught and turned into
        /// bError=true, sError set to the message, and a null return.
        /// </summary>
        public static CPTUser CreateUserObject(out bool bError, out string sError)
        {
            SetAppDomainPermission();

            CPTUser ret = null ;
            bError = false;
            sError = string.Empty;
            try
            {
                ret = new CPTUser() ;
                bError = false;
                sError = string.Empty;
            }
            catch (Exception e)
            {
                bError = true;
                sError = e.Message;
                ret = null;
            }
            return ret;
        }

        public static CPTUser CreateUserObject(CWin32_UserAccount wmiUser, out bool bError, out string sError)
        {
            SetAppDomainPermission();

            CPTUser ret = null;
            bError = false;
            sError = string.Empty;
            try
            {
                ret = new CPTUser(wmiUser);
                bError = false;
                sError = string.Empty;
            }
            catch (Exception e)
            {
                bError = true;
                sError = e.Message;
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Builds a CPTWindowsUser from an existing WindowsIdentity, wrapped in the same
        /// error-to-out-parameter pattern.
        /// </summary>
        public static CPTWindowsUser CreateWindowsUserObject(WindowsIdentity id, out bool bError, out string sError)
        {
            SetAppDomainPermission();

            CPTWindowsUser ret = null;
            bError = false;
            sError = string.Empty;

            try
            {
                ret = new CPTWindowsUser(id);
                bError = false;
                sError = string.Empty;
            }
            catch (Exception e)
            {
                bError = true;
                sError = e.Message;
                ret = null;
            }

            return ret;
        }


        /// <summary>
        /// Same pattern, passing domain, user name and password on to CPTWindowsUser.
        /// </summary>
        public static CPTWindowsUser CreateWindowsUserObject(string sDomainName, string sUsername,
            SecureString secPassword, out bool bError, out string sError)
        {
            SetAppDomainPermission();

            CPTWindowsUser ret = null;
            bError = false;
            sError = string.Empty;
            try
            {
                ret = new CPTWindowsUser(sDomainName, sUsername, secPassword);
                bError = false;
                sError = string.Empty;
            }
            catch (Exception e)
            {
                bError = true;
                sError = e.Message;
                ret = null;
            }
            return ret;
        }

        //-----------------------------
        // IsPasswordEmpty
        //-----------------------------
        public static bool IsPasswordEmpty(string sUsername, string sDomain)
        {
            // Tries a network logon (type 3) with a zero pointer as the third argument. Success is
            // read as an empty password, and the token handle is closed at once.
            IntPtr tokenHandle = System.IntPtr.Zero;
            IntPtr duplicateTokenHandle = System.IntPtr.Zero;
            bool success = false;
            bool bPasswordEmpty = false;

            success = ChpqPlatformSDKFun.LogonUser(
                sUsername,
                sDomain,
                tokenHandle,
                3,      // LOGON32_LOGON_NETWORK
                ChpqPlatformSDKFun.LOGON32_PROVIDER_DEFAULT,
                out duplicateTokenHandle);

            if (success)
            {
                bPasswordEmpty = true;
                ChpqPlatformSDKFun.CloseHandle(duplicateTokenHandle);
            }
            else
            {
                uint dwError = 0;
                dwError = ChpqPlatformSDKFun.GetLastError();
                // These two errors mean the credentials were accepted but the logon itself was
                // refused, so they also count as an empty password. Any other error counts as a
                // non-empty password.
                if (dwError == (uint)ChpqPlatformSDKFun.SystemErrorCodes.ERROR_ACCOUNT_RESTRICTION ||
                  dwError == 1385)      // ERROR_LOGON_TYPE_NOT_GRANTED
                {
                    bPasswordEmpty = true;
                }
                else
                {
                    bPasswordEmpty = false;
                }
            }

            return bPasswordEmpty;
        }

        /// <summary>
        /// Like the three-argument overload, but the caller chooses the logon type and provider,
        /// which are passed on unchanged.
        /// </summary>
        public static CPTWindowsUser CreateWindowsUserObject(string sDomainName, string sUsername,
            SecureString secPassword, uint dwLogonType, uint dwLogonProvider, out bool bError, out string sError)
        {
            SetAppDomainPermission();

            CPTWindowsUser ret = null;
            bError = false;
            sError = string.Empty;
            try
            {
                ret = new CPTWindowsUser(sDomainName, sUsername, secPassword, dwLogonType, dwLogonProvider);
                bError = false;
                sError = string.Empty;
            }
            catch (Exception e)
            {
                bError = true;
                sError = e.Message;
                ret = null;
            }
            return ret;
        }

        #endregion Local Account Properties

        /// <summary>
        /// Every other constructor chains here, and so does CPTBiosUser's through base(), so the
        /// authentication demand guards each construction path.
        /// </summary>
        public CPTUser()
            : base()
        {
            SetAppDomainPermission();
            // A new PrincipalPermissionAttribute has Authenticated set to true, so the outcome
            // rests on the thread principal. Under the WindowsPrincipal policy, that principal
            // resolves to the process's Windows identity unless one was already attached.
            PrincipalPermissionAttribute user = new PrincipalPermissionAttribute(SecurityAction.Demand);
            // Demand user principal authentication
            if (!user.Authenticated || System.Threading.Thread.CurrentPrincipal == null || !System.Threading.Thread.CurrentPrincipal.Identity.IsAuthenticated)
            {
                throw new System.Security.SecurityException("The Windows principal of the code that instantiated the CPTUser object is not authenticated.");
            }
            // The fields start as empty rather than null SecureStrings, so the FullName getter and
            // SetFullName can test Length safely.
            m_secSid = new SecureString();
            m_secName = new SecureString();
            m_secNtDomain = new SecureString();
            m_secFullName = new SecureString();

            m_eBIOSRole = enUserType.Invalid;
            m_eWindowsRole = enUserType.Invalid;
            
            m_secPassword = new SecureString();

            m_listTokens = new List<CPTToken>();
        }

        public CPTUser(Dictionary<SecureString, CWin32_UserAccount> dictAdmins)
            : this()
        {
            // Runs after this(), so the authentication check has already passed.
            m_DictAdmins = dictAdmins;
        }

        public CPTUser(CWin32_UserAccount wmiUser, Dictionary<SecureString, CWin32_UserAccount> dictAdmins)
            : this()
        {
            m_DictAdmins = dictAdmins;
            // The dictionary is stored before Init runs.
            Init(wmiUser);
        }

        public CPTUser(CWin32_UserAccount wmiUser)
            : this()
        {
            // Throws if wmiUser is null, because Init reads from it straight away.
            Init(wmiUser);
        }

        protected void Init(CWin32_UserAccount wmiUser)
        {
            // One temporary SecureString is reused for each field. Each setter keeps its own
            // sealed copy, so disposing the temporary after every assignment leaves the stored
            // values intact.
            SecureString pCtx = new SecureString();

            CPTConvert.StringToSecureString(wmiUser.FullName, ref pCtx);
            // FullName is set from WMI first. If WMI reports an empty full name, the getter's lazy
            // lookup still runs later.
            this.FullName = pCtx;
            pCtx.Dispose();

            CPTConvert.StringToSecureString(wmiUser.Domain, ref pCtx);
            this.NtDomain = pCtx;
            pCtx.Dispose();

            CPTConvert.StringToSecureString(wmiUser.Name, ref pCtx);
            this.Name = pCtx;
            pCtx.Dispose();

            CPTConvert.StringToSecureString(wmiUser.SID, ref pCtx);
            this.SidSecure = pCtx;

            // Its result is ignored, so WindowsRole stays Invalid on this path.
            TrySetWindowsRole();
        }

        private void SetFullName()
        {
            // If IsNtDomainMember, inherited from CPTObject, reports domain membership, the
            // directory lookup is skipped and DOMAIN\name is used directly.
            if (IsNtDomainMember(CPTLog.GetLog()))
            {
                SetFullName(m_secNtDomain, m_secName);
            }
            else
            {
                string sNTDomain = string.Empty ;
                if (m_secNtDomain != null && m_secNtDomain.Length != 0)
                {
                    sNTDomain = new string(CPTConvert.SecureStringToUnicodeCharArray(m_secNtDomain));
                }

                if (sNTDomain == string.Empty)
                {
                    // An empty domain means a local account, so the machine name becomes the WinNT
                    // container.
                    sNTDomain = Environment.MachineName;
                }

                DirectoryEntry oUser = null;

                try
                {
                    oUser = new DirectoryEntry(@"WinNT://" + sNTDomain + @"/" + new string(CPTConvert.SecureStringToUnicodeCharArray(m_secName)));
                }
                catch (Exception)
                {
                    oUser = null;
                }
                if (oUser != null)
                {
                    string sFullName = (string)oUser.Properties["FullName"].Value;
                    CPTConvert.StringToSecureString(sFullName, ref m_secFullName);
                }
                // If the directory gave no full name, the fallback is DOMAIN\name, for example
                // PC1\bob.
                if (m_secFullName == null)
                {
                    SetFullName(m_secNtDomain, m_secName);
                }
                else if (m_secFullName.Length == 0)
                {
                    SetFullName(m_secNtDomain, m_secName);
                }
            }
            if (m_secFullName != null)
            {
                // Seals whichever value was produced, so it matches the read-only copies the
                // property setters store.
                m_secFullName.MakeReadOnly();
            }
        }

        /// <summary>
        /// An empty or null domain is replaced by the machine name. When the name is empty,
        /// m_secFullName is left as it was.
        /// </summary>
        private void SetFullName(SecureString secNtDomain, SecureString secName)
        {
            if (secNtDomain == null)
            {
                secNtDomain = new SecureString();
            }
            if (secNtDomain.Length == 0)
            {
                CPTConvert.StringToSecureString(Environment.MachineName, ref secNtDomain);
            }
            if (secNtDomain != null && secName != null && secNtDomain.Length > 0 && secName.Length > 0)
            {
                string sDomainName = new string(CPTConvert.SecureStringToUnicodeCharArray(secNtDomain));
                string sName = new string(CPTConvert.SecureStringToUnicodeCharArray(secName));

                // The domain and name are joined with a backslash, in the form Windows uses for a
                // qualified account name.
                string strFullName = sDomainName + @"\" + sName;
                CPTConvert.StringToSecureString(strFullName, ref this.m_secFullName);
            }
        }

        // Implement IDisposable.
        [ComVisible(false)]
        public virtual void Dispose()
        {
            // Runs the virtual Dispose(bool), so a subclass override is what actually executes
            // here.
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        [ComVisible(false)]
        protected virtual void Dispose(bool bDisposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_bDisposed)
            {
                // Secure strings are released only when called from Dispose. On the finalizer path
                // they are left to their own finalization.
                if (bDisposing)
                {
                    if (m_secSid != null)
                    {
                        m_secSid.Dispose();
                    }
                    if (m_secName != null)
                    {
                        m_secName.Dispose();
                    }
                    if (m_secNtDomain != null)
                    {
                        m_secNtDomain.Dispose();
                    }
                    if (m_secFullName != null)
                    {
                        m_secFullName.Dispose();
                    }
                    if (m_secPassword != null)
                    {
                        m_secPassword.Dispose();
                    }
                }

            }
            // The flag is set on both paths, so a second Dispose call does nothing.
            m_bDisposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called, and then passes false so that no managed objects
        /// are touched.
        /// </summary>
        [ComVisible(false)]
        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        ~CPTUser()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
    }
}
