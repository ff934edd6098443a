/*
 * Builds a BIOS-side user record by parsing a byte buffer at a moving index: length-prefixed
 * strings for SID, user name and domain, a token mask and a role byte. Plain string copies of SID,
 * user name and domain sit beside the base class's secure strings and are kept in step by the
 * property setters. Most Set* methods move iIndex past what they consumed and restore it on
 * failure, so a caller can stop without a half-moved position. Valid checks the parsed strings
 * against length limits. Construction goes through CPTUser's authenticated-principal check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using AlleLio.GalraRo;

namespace ZenviRen.GalraRo.NET.BIOS
{
	/// <summary>
	/// Contains [as per BIOS] User Parms/Creds
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CPTBiosUser : CPTUser, System.IDisposable
	{
		/// <summary>
		/// local variables for properties
		/// </summary>
		protected bool m_bPasswordDomainRegistered;
		/// <summary>
		/// Filled from bits 0, 1 and 2 of the mask that SetAuthTokensFromMask reads.
		/// </summary>
		protected bool m_bFingerprintDomainRegistered;
		protected bool m_bJavaCardDomainRegistered;
		/// <summary>
		/// Nothing in this class parses it; it is set only through KeyboardLayout.
		/// </summary>
		private uint m_uiKeyboardLayout;

        /// <summary>
        /// The plain copies start empty, so Valid reports false until all three have been set.
        /// </summary>
        protected string m_sSid = String.Empty;
        protected string m_sUsername = String.Empty;
        protected string m_sNTDomain = String.Empty;

		/// <summary>
		/// Implicitly calls base(), so it throws a SecurityException when the thread principal is
		/// not authenticated. CreateBiosUserObject catches that.
		/// </summary>
		public CPTBiosUser() 
		{
		}
		public uint KeyboardLayout
		{
			get { return m_uiKeyboardLayout; }
			set { m_uiKeyboardLayout = value; }
		}
		/// <summary>
		/// Also goes through base(), and stores the dictionary afterwards.
		/// </summary>
		public CPTBiosUser(Dictionary<SecureString, AlleLio.GalraRo.WmiClassesStrongTyped.CWin32_UserAccount> dictAdmins)
		{
			m_DictAdmins = dictAdmins;
		}
		public bool Valid
		{
			get
			{
				bool bValid = true ;
                // Allowed lengths are domain 1–64, user name 1–20 and SID 1–64 characters.
                // Example: a 21-character user name makes Valid false, even if the other two
                // fields are fine.
                if ((m_sNTDomain == String.Empty) || (m_sNTDomain.Length > 64))
                {
                    bValid = false;
                }
                if ((m_sUsername == String.Empty) || (m_sUsername.Length > 20))
                {
                    bValid = false;
                }
                if ((m_sSid == String.Empty) || (m_sSid.Length > 64))
                {
                    bValid = false;
                }

                    return bValid;
			}
		}

        #region Properties
        /// <summary>
        /// The setter updates the plain string and rebuilds the secure copy from it, then seals
        /// that copy.
        /// </summary>
        public string Sid
        {
            get
            {
                return m_sSid;
            }
            set
            {
                m_sSid = value;
                CPTConvert.StringToSecureString(m_sSid, ref m_secSid);
                m_secSid.MakeReadOnly();
            }
        }

        public string Username
        {
            get
            {
                return m_sUsername;
            }
            set
            {
                m_sUsername = value;
                CPTConvert.StringToSecureString(m_sUsername, ref m_secName);
                m_secSid.MakeReadOnly();
            }
        }

        public string NTDomain
        {
            get
            {
                return m_sNTDomain;
            }
            set
            {
                m_sNTDomain = value;
                CPTConvert.StringToSecureString(m_sNTDomain, ref m_secNtDomain);
                m_secSid.MakeReadOnly();
            }
        }

        public bool PasswordDomainRegistered
        {
            get
            {
                return m_bPasswordDomainRegistered;
            }
            set
            {
                m_bPasswordDomainRegistered = value;
            }
        }

        public bool FingerprintDomainRegistered
        {
            get
            {
                return m_bFingerprintDomainRegistered;
            }
            set
            {
                m_bFingerprintDomainRegistered = value;
            }
        }

        public bool JavaCardDomainRegistered
        {
            get
            {
                return m_bJavaCardDomainRegistered;
            }
            set
            {
                m_bJavaCardDomainRegistered = value;
            }
        }

        /// <summary>
        /// Sid is reassigned even when parsing fails; m_sSid is unchanged then, so the secure copy
        /// is only rebuilt from the same value.
        /// </summary>
        public bool SetSid(byte[] abyData, ref int iIndex, System.Text.Encoding enc)
        {
            bool bSet = SetData(abyData, ref iIndex, ref m_sSid, enc);
            Sid = m_sSid;
            return bSet;
        }

        /// <summary>
        /// Uses the UTF-16 little-endian default supplied by SetData's three-argument overload.
        /// </summary>
        public bool SetUsername(byte[] abyData, ref int iIndex)
        {
            bool bSet = SetData(abyData, ref iIndex, ref m_sUsername);
            Username = m_sUsername;
            return bSet;
        }

        public bool SetDomainName(byte[] abyData, ref int iIndex)
        {
            bool bSet = SetData(abyData, ref iIndex, ref m_sNTDomain);
            NTDomain = m_sNTDomain;
            return bSet;
        }

        private bool SetData(byte[] abyData, ref int iIndex, ref string sTarget)
        {
            Encoding enc = Encoding.Unicode;
            return SetData(abyData, ref iIndex, ref sTarget, enc);
        }

        /// <summary>
        /// Format: a two-byte little-endian byte count, then that many bytes. Example: 06 00 61 00
        /// 62 00 63 00 at index 0 gives "abc" and leaves iIndex at 8.
        /// </summary>
        private bool SetData(byte[] abyData, ref int iIndex, ref string sTarget, Encoding enc)
        {
            int iIndexOld = iIndex;
            // If the first read throws, the catch sets the error and the index is put back.
            short nCount = 0x7fff;
            bool bError = true;

            try
            {
                nCount = (short)abyData[iIndex];
                if (IncrementAndCheck(ref iIndex, abyData.Length))
                {
                    // A high byte of 0x80 or more makes nCount negative. GetString then throws,
                    // the catch marks failure, and the index is restored.
                    nCount |= (short)((int)abyData[iIndex] << 8);
                    // The second step needs a byte after the length field, so an empty string at
                    // the very end of the buffer (00 00 as the last bytes) fails.
                    if ((IncrementAndCheck(ref iIndex, abyData.Length)) && (iIndex + nCount <= abyData.Length))
                    {
                        sTarget = enc.GetString(abyData, iIndex, nCount);
                        iIndex += nCount;
                        bError = false;
                    }
                }
            }
            catch
            {
                bError = true;
            }

            if (bError)
            {
                iIndex = iIndexOld;
            }
            return !bError;
        }

        /// <summary>
        /// Moves forward only when the next position still lies inside the array, so iIndex never
        /// goes past the last element.
        /// </summary>
        private bool IncrementAndCheck(ref int iIndex, int iLen)
        {
            bool bOK = false;

            if (iIndex + 1 < iLen)
            {
                iIndex++;
                bOK = true;
            }
            else
            {
                bOK = false;
            }

            return bOK;
        }

        /// <summary>
        /// Reads a two-byte count, then that many mask bytes in little-endian order. Example: count
        /// 1 with mask 05 marks password and Java card as registered and fingerprint as not.
        /// </summary>
        public bool SetAuthTokensFromMask(byte[] abyData, ref int iIndex)
        {
            bool bError = false;

            int iIndexOld = iIndex;
            short nCount = 0x7fff;
            try
            {
                nCount = (short)abyData[iIndex];
                if (IncrementAndCheck(ref iIndex, abyData.Length))
                {

                    nCount |= (short)((int)abyData[iIndex] << 8);

                    uint uiMask = 0;
                    int i = 0;
                    // A failed step sets the error but does not stop the loop; the remaining steps
                    // just fail too.
                    for (i = 0; i < nCount; i++)
                    {
                        if (IncrementAndCheck(ref iIndex, abyData.Length))
                        {
                            uiMask |= (uint)(abyData[iIndex]) << (8 * i);
                        }
                        else
                        {
                            bError = true;
                        }
                    }

                    // Steps past the last mask byte when there is room; its result is ignored.
                    IncrementAndCheck(ref iIndex, abyData.Length);

                    // On error all three flags keep their earlier values and the index is restored
                    // below.
                    if (!bError)
                    {
                        if ((uiMask & 0x1) != 0)
                        {
                            m_bPasswordDomainRegistered = true;
                        }
                        else
                        {
                            m_bPasswordDomainRegistered = false;
                        }

                        if ((uiMask & 0x2) != 0)
                        {
                            m_bFingerprintDomainRegistered = true;
                        }
                        else
                        {
                            m_bFingerprintDomainRegistered = false;
                        }

                        if ((uiMask & 0x4) != 0)
                        {
                            m_bJavaCardDomainRegistered = true;
                        }
                        else
                        {
                            m_bJavaCardDomainRegistered = false;
                        }
                    }
                }
                else
                {
                    bError = true;
                }
            }
            catch
            {
                bError = true;
            }

            if (bError)
            {
                iIndex = iIndexOld;
            }
            return !bError;
        }
        #endregion Properties

        /// <summary>
        /// Runs this class's Dispose(bool) and suppresses finalization, then calls CPTUser's
        /// Dispose(bool) directly.
        /// </summary>
        [ComVisible(false)]
        public override void Dispose()
        {
            this.Dispose(true);
            //The GC arrives here from the Dispose call and don't need to finalize again 
            GC.SuppressFinalize(this);

            base.Dispose(true);
        }
        /// <summary>
        /// Releases nothing of its own; it only sets the m_bDisposed flag it shares with CPTUser.
        /// </summary>
        [ComVisible(false)]
        protected override void Dispose(bool bDisposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_bDisposed)
            {
            }
            m_bDisposed = true;
        }

        /// <summary>
        /// The finalizer passes false to both levels, so no managed objects are touched.
        /// </summary>
        [ComVisible(false)]
        ~CPTBiosUser()
        {
            Dispose(false);
            base.Dispose(false);
        }
        /// <summary>
        /// Reads a single role byte. A clear bit 0 means BIOS Admin and a clear bit 1 means Windows
        /// Admin. Example: 0x02 gives BIOS Admin and Windows NonAdmin.
        /// </summary>
        public bool SetRolesFromMask(byte[] abyData, ref int iIndex)
        {
            byte byData = 0xff;

            bool bError = false;

            byte byMaskBIOS = 0xff;
            byte byMaskWindows = 0xff;

            try
            {
                // An index out of range throws here, before any role is set, so the method returns
                // false and the roles stay unchanged.
                byData = abyData[iIndex];
                byMaskBIOS = (byte)(byData & 0x01);
                byMaskWindows = (byte)(byData & 0x02);

                if (byMaskBIOS == 0)
                {
                    BIOSRole = AlleLio.GalraRo.Xml.enUserType.Admin;
                }
                else
                {
                    BIOSRole = AlleLio.GalraRo.Xml.enUserType.NonAdmin;
                }

                if (byMaskWindows == 0)
                {
                    WindowsRole = AlleLio.GalraRo.Xml.enUserType.Admin;
                }
                else
                {
                    WindowsRole = AlleLio.GalraRo.Xml.enUserType.NonAdmin;
                }

                // Moves past the role byte only if more data follows; unlike the other parsers, it
                // never restores the index.
                IncrementAndCheck(ref iIndex, abyData.Length);
                bError = false;
            }
            catch
            {
                bError = true;
            }

            return !bError;
        }

		/// <summary>
		/// Like the base factories, it sets the principal policy first and turns any exception into
		/// bError and sError with a null return.
		/// </summary>
		public static CPTBiosUser CreateBiosUserObject(out bool bError, out string sError)
		{
			SetAppDomainPermission();

			CPTBiosUser ret = null;
			bError = false;
			sError = string.Empty;
			try
			{
				ret = new CPTBiosUser() ;
				bError = false;
				sError = string.Empty;
			}
			catch(Exception e)
			{
				bError = true;
				sError = e.Message;
				ret = null;
			}
			return ret;
		}
	}
}
