using System;
using System.Text;
using AlleLio.GalraRo;

namespace ZenviRen.GalraRo.NET.BIOS
{
    /// <summary>
    /// BIOS security commands over WMI, sent through CNativeBiosWmi. A nonzero result is the
    /// BIOS return code, or the transport error when the WMI call itself failed (53 when the BIOS
    /// class is absent). The capability flags are read once at construction with
    /// e_GET_SYSTEM_CAPABILITIES, or with e_LEGACY_GET_SEC_CAPABILITIES on a BIOS that lacks it.
    /// Byte 0 of the answer: bit0 AuthNext, bit1 CVH, bit2 FVE, bit3 Password, bit4 Fingerprint,
    /// bit5 JavaCard, bit6 SpareKey, bit7 UUK; byte 1: bit0 SpareKey 2.0, bit1 SID in ASCII,
    /// bit2 setup password shown as BIOS admin password, bit3 public WMI PT format, bit4 Unicode
    /// BIOS admin password. Legacy answer, byte 0: bit0 legacy TPM, bit1 legacy JavaCard, bit2 FVE,
    /// bit3 CVH.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CBiosWmi
    {
        private CNativeBiosWmi m_native;
        /// <summary>
        /// When true every command is shown in FormDebugBiosWmi before and after it is sent.
        /// </summary>
        private bool m_bDebug;

        public bool bAuthNextSupported;
        public bool bCVHCapability;
        public bool bFVECapability;
        public bool bPasswordCapability;
        public bool bFingerprintCapability;
        public bool bJavaCardCapability;
        public bool bHPSpareKeyCapability;
        public bool bLegacyTPMCapability;
        public bool bLegacyJavaCardCapability;
        public bool BLegacyBIOS;
        public bool BDisplaySetupPasswordAsBIOSAdminPasswordCapability;
        public bool BPublicWMIPTFormatCapability;
        public bool BUnicodeBIOSAdminPasswordCapability;
        public bool prop_bSIDInASCIICapability;
        public bool prop_bSK20Capability;
        public bool prop_bUUKCapability;

        public CBiosWmi() : this(false)
        {
        }

        public CBiosWmi(bool bDebug)
        {
            m_bDebug = bDebug;
            m_native = new CNativeBiosWmi();
            ReadCapabilities();
        }

        private void ReadCapabilities()
        {
            byte[] aby;
            if (Exec(enBIOSSecurityCommandTypes.e_GET_SYSTEM_CAPABILITIES, null, enSizeOut.eSIZE_4, out aby) == CPTObject.PT_SUCCESS)
            {
                bAuthNextSupported = Bit(aby, 0, 0);
                bCVHCapability = Bit(aby, 0, 1);
                bFVECapability = Bit(aby, 0, 2);
                bPasswordCapability = Bit(aby, 0, 3);
                bFingerprintCapability = Bit(aby, 0, 4);
                bJavaCardCapability = Bit(aby, 0, 5);
                bHPSpareKeyCapability = Bit(aby, 0, 6);
                prop_bUUKCapability = Bit(aby, 0, 7);
                prop_bSK20Capability = Bit(aby, 1, 0);
                prop_bSIDInASCIICapability = Bit(aby, 1, 1);
                BDisplaySetupPasswordAsBIOSAdminPasswordCapability = Bit(aby, 1, 2);
                BPublicWMIPTFormatCapability = Bit(aby, 1, 3);
                BUnicodeBIOSAdminPasswordCapability = Bit(aby, 1, 4);
            }
            else if (Exec(enBIOSSecurityCommandTypes.e_LEGACY_GET_SEC_CAPABILITIES, null, enSizeOut.eSIZE_4, out aby) == CPTObject.PT_SUCCESS)
            {
                BLegacyBIOS = true;
                bLegacyTPMCapability = Bit(aby, 0, 0);
                bLegacyJavaCardCapability = Bit(aby, 0, 1);
                bFVECapability = Bit(aby, 0, 2);
                bCVHCapability = Bit(aby, 0, 3);
            }
        }

        private static bool Bit(byte[] aby, int iByte, int iBit)
        {
            return aby != null && aby.Length > iByte && (aby[iByte] & (1 << iBit)) != 0;
        }

        /// <summary>
        /// Sends one security command; the input is padded to the next size the BIOS accepts.
        /// </summary>
        private uint Exec(enBIOSSecurityCommandTypes eCommand, byte[] abyIn, enSizeOut eSizeOut, out byte[] abyOut)
        {
            int iLength = (abyIn == null) ? 0 : abyIn.Length;
            enSizeIn[] sizes = { enSizeIn.eSIZE_0, enSizeIn.eSIZE_4, enSizeIn.eSIZE_64, enSizeIn.eSIZE_128, enSizeIn.eSIZE_1024, enSizeIn.eSIZE_4096 };
            int iSizeIn = (int)enSizeIn.eSIZE_4096;
            foreach (enSizeIn size in sizes)
            {
                if ((int)size >= iLength)
                {
                    iSizeIn = (int)size;
                    break;
                }
            }
            byte[] abyData = new byte[iSizeIn];
            if (abyIn != null)
            {
                Array.Copy(abyIn, abyData, Math.Min(iLength, iSizeIn));
            }
            if (m_bDebug)
            {
                new FormDebugBiosWmi(eCommand, abyData).ShowDialog();
            }
            abyOut = new byte[(int)eSizeOut];
            uint uiRetCode = 0;
            int iRV = m_native.NativeExecMethod(enBIOSCommands.e_SECURITY_COMMAND, (uint)eCommand, (uint)iSizeIn, eSizeOut, ref uiRetCode, abyData, ref abyOut);
            if (iRV != 0)
            {
                uiRetCode = (uint)iRV;
            }
            if (m_bDebug)
            {
                new FormDebugBiosWmi(eCommand, abyData, abyOut, uiRetCode).ShowDialog();
            }
            return uiRetCode;
        }

        private uint Exec(enBIOSSecurityCommandTypes eCommand, byte[] abyIn)
        {
            byte[] abyOut;
            return Exec(eCommand, abyIn, enSizeOut.eSIZE_4, out abyOut);
        }

        /// <summary>
        /// Opens and closes a secure session; 0 when the BIOS is in secure mode.
        /// </summary>
        public uint TestBIOSSecureMode()
        {
            uint uiRet = Exec(enBIOSSecurityCommandTypes.e_START_SEC_SESSION, null);
            if (uiRet == CPTObject.PT_SUCCESS)
            {
                uiRet = Exec(enBIOSSecurityCommandTypes.e_END_SEC_SESSION_SECURE, null);
            }
            return uiRet;
        }

        /// <summary>
        /// Asks the BIOS whether the user with this SID is enrolled; uiValue gets its answer.
        /// </summary>
        public uint VerifyPTUser(string sSid, ref uint uiValue)
        {
            byte[] abyOut;
            Encoding enc = prop_bSIDInASCIICapability ? Encoding.ASCII : Encoding.Unicode;
            uint uiRet = Exec(enBIOSSecurityCommandTypes.e_VERIFY_PT_USER, enc.GetBytes(sSid ?? string.Empty), enSizeOut.eSIZE_4, out abyOut);
            if (uiRet == CPTObject.PT_SUCCESS)
            {
                uiValue = BitConverter.ToUInt32(abyOut, 0);
            }
            return uiRet;
        }

        public bool PTUserExistsInBIOS(string sSid)
        {
            uint uiValue = 0;
            return VerifyPTUser(sSid, ref uiValue) == CPTObject.PT_SUCCESS && uiValue != 0;
        }

        public uint GetSystemPolicy(out byte[] abyPolicy)
        {
            return Exec(enBIOSSecurityCommandTypes.e_GET_SYSTEM_POLICY, null, enSizeOut.eSIZE_128, out abyPolicy);
        }

        public uint SetSystemPolicy(byte[] abyPolicy)
        {
            return Exec(enBIOSSecurityCommandTypes.e_SET_SYSTEM_POLICY, abyPolicy);
        }

        public uint ManagePTuser(byte[] abyData)
        {
            return Exec(enBIOSSecurityCommandTypes.e_MANAGE_PT_USER, abyData);
        }

        public uint ManagePTuser24(byte[] abyData)
        {
            return Exec(enBIOSSecurityCommandTypes.e_MANAGE_PT_USER_SPAREKEY20, abyData);
        }

        public uint SetHPSpareKeyFeatures(byte[] abyData)
        {
            return Exec(enBIOSSecurityCommandTypes.e_SET_HP_SPAREKEY_FEATURES, abyData);
        }
    }
}
