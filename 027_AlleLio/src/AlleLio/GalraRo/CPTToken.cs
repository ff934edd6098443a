/*
 * Carries token settings and commands as enum and string properties, a list of per-domain token
 * states, and old and new authentication data kept in SecureString fields. Authentication data can
 * be set from a SecureString or from a char array, and the array is wiped after it is stored.
 * Authentication data is only ever read back as a separate read-only copy. Dispose releases both
 * SecureStrings; the finalizer path leaves them alone.
 */
namespace AlleLio.GalraRo
{
    using AlleLio.GalraRo.Xml;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [ComVisible(false)]
    public class CPTToken : CPTObject, IDisposable
    {
        #region Instance Objects
        /// <summary>
        /// Each enum field starts at its Invalid member, so a value that was never assigned can be
        /// told apart from a real one.
        /// </summary>
        protected enTokenNameValue m_eName = enTokenNameValue.Invalid;
        protected string m_sCardReaderName = string.Empty;
        protected enTokenCommandValue m_eCommand = enTokenCommandValue.Invalid;
        protected enStatusValueToSet m_eStatusCommand = enStatusValueToSet.Invalid;
        /// <summary>
        /// The constructor creates both authentication fields as empty strings, so they stay
        /// non-null until a setter is given null.
        /// </summary>
        protected SecureString m_secOldAuthData;
        protected SecureString m_secNewAuthData;
        protected string m_sKeyboardLayout = string.Empty;
        protected enTokenStateValue m_eState= enTokenStateValue.Invalid;
        protected enStatusValue m_eStatus = enStatusValue.Invalid;
        protected enNumberOfFingersValue m_eNumberOfFingersToLogon = enNumberOfFingersValue.Invalid;
        protected enNumberOfFingersValue m_eMinNumberOfFingersToEnroll = enNumberOfFingersValue.Invalid;
        protected List<CPTTokenDomain> m_listTokenDomains;
        protected bool m_bDisposed;
        #endregion
        public enTokenNameValue Name
        {
            get { return m_eName; }
            set { m_eName = value; }
        }
        public string CardReaderName
        {
            get { return m_sCardReaderName; }
            set { m_sCardReaderName = value; }
        }
        public enTokenCommandValue Command
        {
            get { return m_eCommand; }
            set { m_eCommand = value; }
        }
        public enStatusValueToSet StatusCommand
        {
            get { return m_eStatusCommand; }
            set { m_eStatusCommand = value; }
        }
        public SecureString OldAuthData
        {
            // Returns a new read-only copy rather than the field itself, so disposing the copy
            // leaves the stored value intact; returns null when nothing is stored.
            get {
                SecureString secAuthData = null;
                if (m_secOldAuthData != null) {
                    secAuthData = m_secOldAuthData.Copy();
                    secAuthData.MakeReadOnly();
                }
                return secAuthData; }
            set {
                // The previous SecureString is disposed and nulled before the new value is stored,
                // and the field is passed by reference so
                // CPTConvert.EncodeBase64AndStoreSecureString can assign it.
                if (m_secOldAuthData != null) {
                    m_secOldAuthData.Dispose();
                    m_secOldAuthData = null;
                }
                if (value != null) {
                    CPTConvert.EncodeBase64AndStoreSecureString(ref m_secOldAuthData, value);
                }
                else{
                    m_secOldAuthData = null;
                }
            }
        }
        /// <summary>
        /// Stores the characters, then zeroes the caller's array with CHPQEncrypt.SafeZeroMemory
        /// and sets the caller's reference to null, so no plain copy stays with the caller. A null
        /// array leaves the stored value unchanged.
        /// </summary>
        public void SetOldAuthData(ref Char[] achOldAuthData)
        {
            if (achOldAuthData != null) {
                CPTConvert.EncodeBase64AndStoreSecureString(ref m_secOldAuthData, ref achOldAuthData);
                CHPQEncrypt.SafeZeroMemory(ref achOldAuthData);
                achOldAuthData = null;
            }
        }

        public SecureString NewAuthData
        {
            // Follows the same copy rule as OldAuthData: each read gives a separate read-only
            // copy, or null.
            get {
                SecureString secAuthData = null;
                if (m_secNewAuthData != null) {
                    secAuthData = m_secNewAuthData.Copy();
                    secAuthData.MakeReadOnly();
                }
                return secAuthData; }
            set {
                if (m_secNewAuthData != null) {
                    m_secNewAuthData.Dispose();
                    m_secNewAuthData = null;
                }
                if (value != null) {
                    CPTConvert.EncodeBase64AndStoreSecureString(ref m_secNewAuthData, value);
                }
                else {
                    m_secNewAuthData = null;
                }
            }
        }
        /// <summary>
        /// Mirrors SetOldAuthData for the new authentication data, including wiping and nulling the
        /// caller's array.
        /// </summary>
        public void SetNewAuthData(ref Char[] achNewAuthData)
        {
            if (achNewAuthData != null) {
                CPTConvert.EncodeBase64AndStoreSecureString(ref m_secNewAuthData, ref achNewAuthData);
                CHPQEncrypt.SafeZeroMemory(ref achNewAuthData);
                achNewAuthData = null;
            }
        }

        public string KeyboardLayout
        {
            get { return m_sKeyboardLayout; }
            set { m_sKeyboardLayout = value; }
        }

        public enTokenStateValue State
        {
            get { return m_eState; }
            set { m_eState = value; }
        }

        public enStatusValue Status
        {
            get { return m_eStatus; }
            set { m_eStatus = value; }
        }
        public enNumberOfFingersValue NumberOfFingersToLogon
        {
            get { return m_eNumberOfFingersToLogon; }
            set { m_eNumberOfFingersToLogon = value; }
        }

        public enNumberOfFingersValue MinNumberOfFingersToEnroll
        {
            get { return m_eMinNumberOfFingersToEnroll; }
            set { m_eMinNumberOfFingersToEnroll = value; }
        }
        /// <summary>
        /// There is only a getter, so callers add and remove CPTTokenDomain entries on the returned
        /// list itself.
        /// </summary>
        public List<CPTTokenDomain> Domains
        {
            get { return m_listTokenDomains; }
        }

        /// <summary>
        /// Creates empty SecureStrings so that, before any value is set, the authentication getters
        /// return empty read-only copies instead of null.
        /// </summary>
        public CPTToken()
        {
            m_listTokenDomains = new List<CPTTokenDomain>();
            m_secNewAuthData = new SecureString();
            m_secOldAuthData = new SecureString();
            m_sCardReaderName = string.Empty;
            m_sKeyboardLayout = string.Empty;
        }

        /// <summary>
        /// Calls Dispose(true) and then GC.SuppressFinalize, so the finalizer will not run later
        /// for this object.
        /// </summary>
        [ComVisible(false)]
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [ComVisible(false)]
        protected virtual void Dispose(bool bDisposing)
        {
            // The body runs once; later calls only set m_bDisposed again. The SecureStrings are
            // disposed only on the Dispose() path, because they are managed objects the finalizer
            // should not touch.
            if (m_bDisposed == false) {
                if (bDisposing) {
                    // Get rid of managed resources
                    if (m_secOldAuthData != null) {
                        m_secOldAuthData.Dispose();
                    }
                    if (m_secNewAuthData != null) {
                        m_secNewAuthData.Dispose();
                    }
                }
                // No unmanaged resources here.
            }
            m_bDisposed = true;

        }

        [ComVisible(false)]
        ~CPTToken()
        {
            // call the Dispose(false) here indirectly since we don't want to touch
            // any other managed objects accidentally.
            Dispose(false);
        }

    }
}
