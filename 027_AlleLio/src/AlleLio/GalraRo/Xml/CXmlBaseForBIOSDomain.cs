/*
 * Turns an XML document held by the base class into firmware requests sent through the CBiosWmi
 * object in m_wmi. ExtractSpareKeyData and ExtractUserData read commands and per-user records
 * (SID, names, keys, token policy, spare-key blob) into fields and m_lstPTUserData.
 * SetSpareKeyPolicy, SetPTUser and EnsureSystemPolicyIsSet then pack those values into byte
 * buffers and call m_wmi. SetPTUser hands off to SetPTUserUUK, which lays out a length-prefixed
 * user record and, when m_wmi reports SK20 capability, appends a spare-key section rebuilt by
 * BiosBlobFromDpBlob and its custom-question helpers. m_log and m_wmi are public fields that most
 * methods dereference directly, so callers set them first; DoInit prepares the list, log path and
 * global policy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using ZenviRen;
using ZenviRen.GalraRo.NET.BIOS;
using System.Diagnostics;
using AlleLio.PTPolicy;
using AlleLio.PTLog;


namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Holder for BIOS domain specific properties and methods
    ///  designed to accommodate both IDPT and SMBIOS interaction
    /// </summary>
    [ComVisible(false)]
    public class CXmlBaseForBIOSDomain : CXmlBase
    {

        /// <summary>
        /// Defines the starting WORD for custom secure questions.  Used.
        /// </summary>
        protected const Byte SPAREKEY_QUESTION_LOWERBOUND_CUSTOM = 101;

        /// <summary>
        /// Defines the last WORD for custom secure questions.  Currently unused.
        /// </summary>
        protected const Byte SPAREKEY_QUESTION_UPPERBOUND_CUSTOM = 255;

        /// <summary>
        /// Defines the starting WORD for standardized secure questions. Currently unused.
        /// </summary>
        protected const Byte SPAREKEY_QUESTION_LOWERBOUND_STANDARD = 0;

        /// <summary>
        /// Defines the last WORD for standardized secure questions. Used.
        /// </summary>
        protected const Byte SPAREKEY_QUESTION_UPPERBOUND_STANDARD = 11;


        #region Public Class Data
        /// <summary>
        /// Read-only view of the command ExtractSpareKeyData stored; it is lowercased when it came
        /// from XML and empty when the node was missing. The backing field is public as well, so it
        /// can also be written directly.
        /// </summary>
        public string prop_sSpareKeyCommand
        {
            get { return m_sSpareKeyCommand; }
        }
        /// <summary>
        /// Same as prop_sSpareKeyCommand but for the override command, which SetSpareKeyPolicy maps
        /// to bit 0x01 of the first feature byte.
        /// </summary>
        public string prop_sSpareKeyOverrideCommand
        {
            get { return m_sSpareKeyOverrideCommand; }
        }
        /// <summary>
        /// Filled by ExtractUserData, which only appends, so calling it twice on one document lists
        /// every user twice. DoInit creates the list and ExtractUserData recreates it if it was set
        /// to null.
        /// </summary>
        public List<PTUserData> m_lstPTUserData;
        /// <summary>
        /// SetSpareKeyPolicy compares this against "enable" and "disable" after lowercasing it; any
        /// other value, including empty, counts as no spare-key command. A null value makes that
        /// comparison throw, which SetSpareKeyPolicy reports as 18.
        /// </summary>
        public string m_sSpareKeyCommand = String.Empty;
        /// <summary>
        /// An unrecognized or empty override value leaves its feature bit clear and does not by
        /// itself decide whether SetSpareKeyPolicy sends the features.
        /// </summary>
        public string m_sSpareKeyOverrideCommand = String.Empty;
        /// <summary>
        /// Filled through the ref argument of CPTLog.SetLoggingLocation during DoInit.
        /// </summary>
        public string m_sLogPath = String.Empty;
        /// <summary>
        /// Every method here logs through this field without a null check, including inside its
        /// catch blocks, so it has to be assigned before any of them runs.
        /// </summary>
        public CPTLog m_log;
        /// <summary>
        /// Loaded by DoInit from the global policy; prop_bSaveXML reads it to decide whether byte
        /// buffers are dumped through DumpAby.
        /// </summary>
        public CPTPolicy m_cPTPolicy;
        /// <summary>
        /// Capability flags on this object choose the record layout (UUK, SK20, SID in ASCII).
        /// SetSpareKeyPolicy checks it for null; SetPTUser, SetPTUserUUK, EnsureSystemPolicyIsSet,
        /// Is2009System and the blob parser dereference it directly.
        /// </summary>
        public CBiosWmi m_wmi;
        /// <summary>
        /// UTF-16 little-endian; used to encode the SID when the firmware does not report ASCII SID
        /// capability, both when sizing the buffer and when copying into it.
        /// </summary>
        private Encoding m_encU16LE = Encoding.Unicode;
        /// <summary>
        /// Chosen for the SID instead of the UTF-16 encoder when m_wmi.prop_bSIDInASCIICapability
        /// is true, so each SID character then takes one byte instead of two.
        /// </summary>
        private Encoding m_encASCII = Encoding.ASCII;
        #endregion

        #region Constructors and Destructor 
        /// <summary>
        /// Constructor - uses base class constructor
        /// </summary>
        public CXmlBaseForBIOSDomain()
            : base()
        {
            // Runs after the base constructor has taken in the document; a ChpqException from
            // DoInit aborts construction of the object.
            DoInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlDoc">XML DOM document to wrap</param>
        public CXmlBaseForBIOSDomain(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            DoInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlReader">XML reader containing an XML document</param>
        public CXmlBaseForBIOSDomain(XmlReader xmlReader)
            : base(xmlReader)
        {
            DoInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlStream">StreamReader containing an XML document</param>
        public CXmlBaseForBIOSDomain(Stream xmlStream)
            : base(xmlStream)
        {
            DoInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlString">String containing an XML document</param>
        public CXmlBaseForBIOSDomain(string xmlString)
            : base(xmlString)
        {
            DoInit();
        }

        public CXmlBaseForBIOSDomain(TextReader xmlTextReader)
            : base(xmlTextReader)
        {

        }

        /// <summary>
        /// True only when a policy is loaded and it enables XML saving; both DumpAby calls in this
        /// class are gated by it, so with no policy nothing is dumped.
        /// </summary>
        public bool prop_bSaveXML
        {
            get
            {
                return (null != m_cPTPolicy && m_cPTPolicy.BIsSavingXMLEnabled);
            }
        }

        /// <summary>
        /// Runs three setup steps in order: create the user list, resolve the log path into
        /// m_sLogPath, load the global policy. Each step is wrapped so any failure leaves as a
        /// ChpqException whose message carries the inner message, and later steps do not run once
        /// one has failed.
        /// </summary>
        private void DoInit()
        {
            try
            {
            m_lstPTUserData = new List<PTUserData>();
            if (null == m_lstPTUserData)
            {
                throw new ChpqException("Can't instantiate m_lstPTUserData");
            }

                
            }
            catch (Exception ex)
            {
                 // The ChpqException thrown just above is also caught here and wrapped again, so
                 // its text appears a second time after the "Exception:" suffix.
                 throw new ChpqException("Can't instantiate m_lstPTUserData. Exception:" + ex.Message);
            }
            try
            {
                // A failure here stops DoInit before the policy is loaded, which leaves
                // m_cPTPolicy null and prop_bSaveXML false.
                CPTLog.SetLoggingLocation(ref m_sLogPath); 
            }
            catch (Exception ex)
            {

                throw new ChpqException("Can't set logging location. Exception:" + ex.Message);
            }
            try
            {
                // A null policy is turned into a ChpqException, which the catch below wraps again,
                // so the final message repeats the text once before and once after "Exception:".
                m_cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
                if (null == m_cPTPolicy)
                {
                    throw new ChpqException("Can't instantiate CPTPolicy");
                }
            }
            catch (Exception ex)
            {
                throw new ChpqException("Can't instantiate CPTPolicy. Exception:" + ex.Message);
            }  
        }


        #endregion


        #region Public Class Methods

        /// <summary>
        /// Looks up two single nodes by XPath and stores their text, lowercased with the invariant
        /// culture, in m_sSpareKeyCommand and m_sSpareKeyOverrideCommand; a missing node resets the
        /// field to empty rather than keeping an earlier value. Must run before SetSpareKeyPolicy,
        /// which only reads these fields. Any exception is logged as critical and rethrown as a
        /// ChpqException carrying only the original message, so the original exception type and
        /// stack are not kept.
        /// </summary>
        public void ExtractSpareKeyData()
        {
            try
            {
                m_log.LogTraceInMessage(this.GetType().ToString(), "ExtractSpareKeyData", "Started");

                // Look for Spare Key command
                XmlNode xnSpareKeyCommand = m_xDoc.SelectSingleNode(SpareKeyCommandXpath, NSMgr);

                if (null != xnSpareKeyCommand)
                {
                    m_log.LogFormatInformationMessage(GetType().ToString(), "ExtractSpareKeyData", "SpareKey Command '{0}' processed.", xnSpareKeyCommand.InnerText);
                    // Lowercasing here lets the XML use any letter case, e.g. "Enable" and
                    // "ENABLE" both end up as "enable".
                    m_sSpareKeyCommand = xnSpareKeyCommand.InnerText.ToLowerInvariant();
                }
                else
                {
                    m_log.LogFormatInformationMessage(this.GetType().ToString(), "ExtractSpareKeyData", "No value passed for SpareKey status command.  Setting to empty string.");
                    m_sSpareKeyCommand = String.Empty;
                }

                m_log.LogInformationMessage(this.GetType().ToString(), "ExtractSpareKeyData", "SpareKey command processed.");


                // Look for Override
                XmlNode xnSpareKeyOverrideCommand = m_xDoc.SelectSingleNode(SpareKeyOverrideCommandXpath, NSMgr);

                if (null != xnSpareKeyOverrideCommand)
                {
                    m_log.LogFormatInformationMessage(GetType().ToString(), "ExtractSpareKeyData", "SpareKeyOverride Command '{0}' processed.", xnSpareKeyOverrideCommand.InnerText);
                    m_sSpareKeyOverrideCommand = xnSpareKeyOverrideCommand.InnerText.ToLowerInvariant();
                }
                else
                {
                    m_log.LogFormatInformationMessage(this.GetType().ToString(), "ExtractSpareKeyData", "No value passed for SpareKey Override status command.  Setting to empty string.");
                    m_sSpareKeyOverrideCommand = String.Empty;
                }

                m_log.LogInformationMessage(this.GetType().ToString(), "ExtractSpareKeyData", "SpareKey Override command processed.");
            }
            catch (Exception ex)
            {

                m_log.LogCriticalMessage(this.GetType().ToString(), "ExtractSpareKeyData", "Unable to extract domain data from input XML");
                throw new ChpqException(ex.Message);
            }

            m_log.LogFormatTraceOutMessage(this.GetType().ToString(), "ExtractSpareKeyData", "Completed");
        }


        /// <summary>
        /// Folds the two stored commands into a 4-byte feature array and sends it with one m_wmi
        /// call. A spare-key "enable" sets bit 0x02 of byte 0 and an override "enable" sets bit
        /// 0x01; "disable" leaves its bit clear but still counts as a valid command, and bytes 1 to
        /// 3 are always zero. Examples: enable/enable sends 0x03, enable/missing sends 0x02,
        /// missing/disable sends 0x00, and missing/missing sends nothing.
        /// </summary>
        public UInt32 SetSpareKeyPolicy()
        {
            m_log.LogFormatTraceInMessage(this.GetType().ToString(), "SetSpareKeyPolicy", "Started");

            // Stays PT_SUCCESS when no command is recognized, so the return value alone does not
            // show whether anything was sent.
            UInt32 ulRetVal = PT_SUCCESS;
            // Ensure that at least one item was found in the XML file to cause us to attempt this.
            bool bValidCmds = false;
            try
            {
                if (null != m_wmi)
                {
                    // abyData2 names the same array as abyFeatures, so the bits set below land in
                    // the buffer that is sent.
                    byte[] abyFeatures = new byte[4];
                    byte[] abyData2 = abyFeatures;
                    // Lowercased again because the field is public and may hold a value that did
                    // not come through ExtractSpareKeyData.
                    if (m_sSpareKeyCommand.ToLowerInvariant() == "enable")
                    {
                        abyData2[0] |= 0x02;
                        bValidCmds = true;
                    }
                    else if (m_sSpareKeyCommand.ToLowerInvariant() == "disable")
                    {
                        // OR above -- don't overwrite
                        bValidCmds = true;
                    }
                    else
                    {
                        // A missing or unknown spare-key command clears the flag here, but a
                        // recognized override command below sets it again, so the override alone
                        // is enough to cause a send.
                        bValidCmds = false;
                    }
                    // Handle changes like what we already have
                    if (m_sSpareKeyOverrideCommand.ToLowerInvariant() == "enable")
                    {
                        // ORed in so a bit already set by the spare-key command is kept; enabling
                        // both gives 0x02 | 0x01 = 0x03.
                        abyData2[0] |= 0x01;
                        bValidCmds = true;
                    }
                    else if (m_sSpareKeyOverrideCommand.ToLowerInvariant() == "disable")
                    {
                        // OR above -- don't overwrite
                        bValidCmds = true;
                    }
                    else
                    {
                        // No override command; keep the result of the spare key command

                    }

                    
                    
                    if (bValidCmds)
                    {
                        if (prop_bSaveXML)
                        {
                            // Dumps the exact bytes about to be sent, under a fixed file name,
                            // only when the policy enables XML saving.
                            DumpAby(abyData2, "XmlDPM_SetAllPolicies_abySpareKeyFeatures.txt");
                        }
                        // The firmware call's status becomes the return value unchanged.
                        ulRetVal = m_wmi.SetHPSpareKeyFeatures(abyData2);
                    }
                }
                else
                {
                    // With no m_wmi nothing is sent and 28 is returned without an error being
                    // logged.
                    ulRetVal = 28;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null command field, is logged and reported
                // as 18.
                ulRetVal = 18;
                m_log.LogFormatErrorMessage(GetType().ToString(), "SetSpareKeyPolicy", "Exception occurred: '{0}'", ex.Message);
            }

            m_log.LogFormatTraceOutMessage(GetType().ToString(), "SetSpareKeyPolicy", "Completed with {0}", ulRetVal);
            return ulRetVal;
        }

        /// <summary>
        /// Adapts one PTUserData to SetPTUserUUK: maps the action enum to its byte, turns the uint
        /// keyboard layout into 4 bytes, picks the 20-character display name and passes no bitmap.
        /// Only firmware with UUK capability is written; otherwise the error is logged and
        /// UInt32.MaxValue is returned. m_wmi is read without a null check, so it must be set.
        /// </summary>
        public UInt32 SetPTUser(enManageUserActions eAction, PTUserData strUser)
        {
            UInt32 ulRetVal = UInt32.MaxValue;
            // Unknown enum values become 0xFF, which SetPTUserUUK writes as the action byte
            // unchanged.
            Byte byAction = this.enManageUserActionsToByte(eAction);
            Byte[] abyKeyboardLayout = new Byte[4]; // 4 bytes

            // BitConverter uses the machine byte order, little-endian on x86 and x64, so a layout
            // of 0x12345678 becomes 78 56 34 12; the result is always 4 bytes, which passes the
            // length check in SetPTUserUUK.
            abyKeyboardLayout = BitConverter.GetBytes(strUser.m_uiKeyboardLayout);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUser", "KeyboardLayout 0x{0:X8}", strUser.m_uiKeyboardLayout);

            if (m_wmi.prop_bUUKCapability)
            {
                // Passing null for the bitmap means only its 2-byte length slot is reserved when
                // SetPTUserUUK sizes the buffer.
                ulRetVal = this.SetPTUserUUK(byAction,
                                             abyKeyboardLayout,
                                             strUser.prop_sSID,
                                             strUser.prop_sDisplayUserName2,
                                             strUser.prop_sNTDomain,
                                             null,
                                             strUser.prop_abyeUKP,
                                             strUser.prop_abySUK,
                                             strUser.prop_abyPerUserTokenPolicy,
                                             strUser.prop_abySpareKeyBlob,
                                             strUser.m_bDeleteSpareKey);

            }
            else
            {
                m_log.LogFormatErrorMessage(GetType().ToString(), "SetPTUser", "Unified User Key (UUK) is not supported. '{0} User' action not performed!", eAction.ToString());
            }

            return ulRetVal;
        }

        /// <summary>
        /// Builds the whole user record in one byte array and sends it with ManagePTuser24 when
        /// m_wmi reports SK20 capability, else with ManagePTuser. The buffer is sized first, then
        /// filled field by field in the order of the layout comment below, with nIndex tracking the
        /// write offset; sizing and filling must cover the same fields with the same encodings. A
        /// keyboard layout error sets 24 but filling continues, and the PT_SUCCESS check before
        /// sending then skips the send.
        /// </summary>
        public UInt32 SetPTUserUUK(Byte byAction,
                           Byte[] abyKeyboardLayout,
                           string sSID,
                           string sUserName,
                           string sNTDomain,
                           Byte[] abyBitmap,
                           Byte[] abyEncryptedUserKeyPayload,
                           Byte[] abySymmetricUserKey,
                           Byte[] abyPerUserTokenPolicy,
                           Byte[] abySpareKeyBlob,
                           bool bDeleteSpareKey)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "SetPTUserUUK", "Started");
            UInt32 ulRetVal = PT_SUCCESS;

            // Only null is rejected, and before m_wmi is touched; an empty SID continues through
            // the normal path.
            if (null == sSID)
            {
                m_log.LogErrorMessage(GetType().ToString(), "SetPTUserUUK", "SID passed as null");
                ulRetVal = 24;
                m_log.LogTraceOutMessage(GetType().ToString(), "SetPTUserUUK", "Completed with " + ulRetVal.ToString("X"));
                return ulRetVal;
            }


            // compute amount of space needed
            // includes 4 bytes at front giving us amount of data passed.

            // General PT User structure (XmlDPM 1.0)
            //
            // Byte
            // 0    Action: 0x00 Remove, 0x01 Add, 0x02 Edit
            // 1-4  KeyboardLayout
            // 5-6  Instance (SID) Length
            // 7-n  Instance (SID) (b1:b2:..:bn) where b2i-1 is hi nibble of byte i, b2i is low nibble
            // n+1-n+2  UserName Length
            // n+3-m    UserName
            // m+1-m+2  NTDomain Length
            // m+3-o    NTDomain
            // o+1-o+2  Bitmap Length
            // o+3-p    Bitmap
            // p+1-p+2  eUKP Length
            // p+3-q    eUKP
            // q+1_q+2  SUK Length
            // q+3-r    SUK
            // r+1-r+2  TokenPolicy Length
            // r+3-s    TokenPolicy
            // s+1-s+2  Spare Key Blob Length
            // s+3-t    Spare Key Blob

            // 2nd version of this structure
            // s+1-s+2  Spare Key Blob Length


            // Establish amount of memory need to be allocated
            int nSize = 1 + 4 + 2 + getSize(sSID,
                                                 m_wmi.prop_bSIDInASCIICapability ? m_encASCII : m_encU16LE) +
                        2 + getSize(sUserName) +
                        2 + getSize(sNTDomain) +
                        2 + 2 + 2 + 2;

            // The fixed part counted above is 19 bytes: action 1, layout 4, and seven 2-byte
            // length fields for SID, user name, domain, bitmap, eUKP, SUK and token policy. Each
            // array adds its own length only when present, so a record with a 16-byte eUKP, a
            // 32-byte SUK, a 4-byte token policy and no bitmap needs 19 + 52 bytes plus the three
            // string sizes.
            if (null != abyBitmap)
            {
                nSize += abyBitmap.Length;
            }

            if (null != abyEncryptedUserKeyPayload)
            {
                nSize += abyEncryptedUserKeyPayload.Length;
            }

            if (null != abySymmetricUserKey)
            {
                nSize += abySymmetricUserKey.Length;
            }

            if (null != abyPerUserTokenPolicy)
            {
                nSize += abyPerUserTokenPolicy.Length;
            }

            // Holds the spare-key section appended for SK20 firmware: the 5-byte delete marker or
            // the output of BiosBlobFromDpBlob; it stays null when conversion fails.
            Byte[] abyResult = null;
            Byte[] abyBlobKeyboardLayout = null;
            enHS_RETURN_CODES resultCode;
            // Sizing here and the copy further down test the same flag, so the extra section is
            // counted and written only for SK20 firmware.
            if (m_wmi.prop_bSK20Capability)
            {
                 m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == true");

                resultCode = enHS_RETURN_CODES.PT_OK;
                // A delete request ignores abySpareKeyBlob and uses a fixed 5-byte section instead
                // of converting a blob.
                if (bDeleteSpareKey)
                {                    
                    resultCode = enHS_RETURN_CODES.PT_OK;
                    abyResult = null;
                    abyResult = new byte[5];
                    abyResult[0] = Convert.ToByte(0);
                    abyResult[1] = Convert.ToByte(0);
                    abyResult[2] = Convert.ToByte(0);
                    abyResult[3] = Convert.ToByte(1);
                    abyResult[4] = Convert.ToByte(255); // this value represents a not present questions blob
                    m_log.LogInformationMessage(GetType().ToString(), "SetPTUserUUK", "bDeleteSpareKey SpareKeyCommandXpath operation detected");
                }
                else
                {
                    // On any non-success code abyResult comes back null, which selects the 4-byte
                    // reservation below.
                    resultCode = this.BiosBlobFromDpBlob(abySpareKeyBlob, out abyResult, out abyBlobKeyboardLayout);
                }

                // Numeric zero is treated as success here; only the section's own length is added,
                // with no separate 2-byte length slot.
                if ( (0 == (uint)resultCode) && (null != abyResult) )
                {
                    nSize += abyResult.Length;
                }
                else
                {
                    // Four bytes are reserved in place of the section, and abyResult stays null
                    // when it reaches CopyArrayData2.
                    nSize += 4; // blob count
                }
            }
            else
            {
                 m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == false");
            }


            // Allocate our buffer
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Allocating {0} bytes for abyDataIn", nSize);
            // New byte arrays start zeroed, so any slot not written below goes out as zero.
            Byte[] abyDataIn = new Byte[nSize];

            int nIndex = 0;

            // Convert add to edit if the key already exists
            if (byAction == (Byte)(CXmlBaseForBIOSDomain.enManageUserActions.eAdd) &&
                    true == m_wmi.PTUserExistsInBIOS(sSID))
            {
                // Checked for every add request through a firmware query on the SID; the change
                // has to happen before byte 0 is written, and it also affects the null-layout rule
                // below.
                byAction = (Byte)(CXmlBaseForBIOSDomain.enManageUserActions.eEdit);
                m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Converted action from 'add' to 'edit' for user '{0}'.", sSID);
            }

            abyDataIn[nIndex++] = byAction;
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added action. Post-offset = {0}", nIndex);

            // Exactly 4 bytes are copied. Any other length sets 24 without advancing nIndex, so
            // the following fields start at offset 1 and the record is not sent. A null layout
            // sets 24 for an add; for edit or remove, judged after the add-to-edit conversion,
            // four zero bytes take its place.
            if (null != abyKeyboardLayout)
            {
                if (4 == abyKeyboardLayout.Length)
                {
                    abyKeyboardLayout.CopyTo(abyDataIn, nIndex);
                    nIndex += abyKeyboardLayout.Length;
                    m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added keyboard layout. Post-offset = {0}", nIndex);
                }
                else
                {
                    ulRetVal = 24;
                    m_log.LogFormatErrorMessage(GetType().ToString(), "SetPTUserUUK", "Keyboard layout passed as {0} bytes, not 4", abyKeyboardLayout.Length);
                }

            }
            else
            {
                if (byAction == (Byte)(CXmlBaseForBIOSDomain.enManageUserActions.eAdd))
                {
                    m_log.LogErrorMessage(GetType().ToString(), "SetPTUserUUK", "Keyboard layout passed as null");
                    ulRetVal = 24;
                }
                else
                {
                    m_log.LogInformationMessage(GetType().ToString(), "SetPTUserUUK", "Keyboard layout passed as null; sending 4 bytes of 0's to BIOS.");
                    abyDataIn[nIndex++] = (Byte)0;
                    abyDataIn[nIndex++] = (Byte)0;
                    abyDataIn[nIndex++] = (Byte)0;
                    abyDataIn[nIndex++] = (Byte)0;
                }
            }

            // The SID encoding here must be the same one passed to getSize when sizing the buffer;
            // with ASCII each SID character takes one byte, with UTF-16 two.
            nIndex = CopyStringData(nIndex, sSID, ref abyDataIn, (m_wmi.prop_bSIDInASCIICapability ? m_encASCII : m_encU16LE));
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added SID. Post-offset = {0}", nIndex);

            // User name and domain use the one-argument form, the same form used for them when the
            // buffer was sized.
            nIndex = CopyStringData(nIndex, sUserName, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added username. Post-offset = {0}", nIndex);

            nIndex = CopyStringData(nIndex, sNTDomain, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added NT Domain. Post-offset = {0}", nIndex);

            // The four arrays follow in the order of the layout comment; a null one was sized as
            // its 2-byte length slot only.
            nIndex = CopyArrayData(nIndex, abyBitmap, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added bitmap. Post-offset = {0}", nIndex);

            nIndex = CopyArrayData(nIndex, abyEncryptedUserKeyPayload, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added eUKP. Post-offset = {0}", nIndex);

            nIndex = CopyArrayData(nIndex, abySymmetricUserKey, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added SUK. Post-offset = {0}", nIndex);

            nIndex = CopyArrayData(nIndex, abyPerUserTokenPolicy, ref abyDataIn);
            m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added token policy. Post-offset = {0}", nIndex);


            if (m_wmi.prop_bSK20Capability)
            {
                 m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == true");

                // Space for this was reserved above as abyResult's length, or 4 bytes when
                // abyResult is null.
                nIndex = CopyArrayData2(nIndex, abyResult, ref abyDataIn);
                m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "Added SpareKey 2.0 information. Post-offset = {0}", nIndex);
            }
            else
            {
                 m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == false");
                
                // no op, old BIOS don't accept adding extra data
            }


            // Nothing is sent when a layout error was recorded; the built buffer is dropped and
            // the error code returned.
            if (PT_SUCCESS == ulRetVal)
            {
                try
                {
                    if (PT_SUCCESS == ulRetVal)
                    {
                        if (prop_bSaveXML)
                        {
                            // A new GUID in the dump file name keeps each call's dump separate,
                            // even for users with the same name.
                            Guid guidNewGuid = Guid.NewGuid();
                            string sGuid = guidNewGuid.ToString();
                            string sUniFileName = @"SetPTUser_abyDataIn_" + sUserName + @"_" + sGuid + @".txt";
                            DumpAby(abyDataIn, sUniFileName);
                        }

                        if (m_wmi.prop_bSK20Capability)
                        {
                             m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == true");
                            // SK20 firmware takes the record with the spare-key section through
                            // ManagePTuser24; other firmware gets the shorter record through
                            // ManagePTuser.
                            ulRetVal = m_wmi.ManagePTuser24(abyDataIn);
                        }
                        else
                        {
                             m_log.LogFormatInformationMessage(GetType().ToString(), "SetPTUserUUK", "m_wmi.prop_bSK20Capability == false");

                            ulRetVal = m_wmi.ManagePTuser(abyDataIn);
                        }

                        if (PT_SUCCESS != ulRetVal)
                        {
                            m_log.LogFormatErrorMessage(GetType().ToString(), "SetPTUserUUK", "SetPTUser (CmdType: 0x21) Failed: 0x{0:X}", ulRetVal);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception during the dump or the send is logged and returned as 18;
                    // earlier layout errors never reach this block.
                    ulRetVal = 18;
                    String sMessage = "SetPTUserUUK Exception: " + ex.Message;
                    m_log.LogErrorMessage(GetType().ToString(), "SetPTUserUUK", sMessage);
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "SetPTUserUUK", "Completed with " + ulRetVal.ToString("X"));
            return ulRetVal;
        }
        /// <summary>
        /// Converts the spare-key blob read from XML into the section sent to SK20 firmware. Input:
        /// bytes 0-1 a count, 2-4 three question numbers, 5 and 6 byMaxQuestions and byQuestions,
        /// 7-10 a keyboard layout, 11 a length L, then L bytes, a 4-byte length N, N bytes, and the
        /// text of each custom question. Output: a 4-byte size, the count bytes swapped, bytes 5
        /// and 6, the layout, L and its bytes, each question as number, length and text, then N and
        /// its N bytes.
        /// </summary>
        private enHS_RETURN_CODES BiosBlobFromDpBlob(byte[] abySpareKeyBlob, out byte[] abyResult, out byte[] abyKeyboardLayoutOutput)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Started");
            abyKeyboardLayoutOutput = null;
            enHS_RETURN_CODES enRet = enHS_RETURN_CODES.PT_OK;
            abyResult = null;


            // SPARE KEY DATA IS NOT supported.
            // We want a UUK capable BIOS, but not a Spare Key 2.0 Capable BIOS,
            // Therefore we are providing a blob consistent with the SpareKey 1.0 blob.
            // We return PT_NOTIMPLEMENTED because this was a requested operation
            // that is not implemented for the current target
            if (!m_wmi.prop_bSK20Capability)
            {
                // Without SK20 capability no conversion is done: PT_NOTIMPL is returned and
                // abyResult stays null.
                m_log.LogFormatInformationMessage(GetType().ToString(), "BiosBlobFromDpBlob", "m_wmi.prop_bSK20Capability == false");
                enRet = enHS_RETURN_CODES.PT_NOTIMPL;
            }
            else
            {
                 m_log.LogFormatInformationMessage(GetType().ToString(), "BiosBlobFromDpBlob", "m_wmi.prop_bSK20Capability == true");
            

                // if no question blob provided by DP, simply set ulCount4 == 0, CmdTyp22 (OEM) does not expect anything else
                if (null == abySpareKeyBlob)
                {
                    //.NET initializes byte[] objects to 0s
                    abyResult = new byte[4];
                    if (null == abyResult)
                    {
                       enRet =  enHS_RETURN_CODES.PT_NULL_OBJECT;
                    }
                    else
                    {
                        // A null input blob gives a 4-byte zero section with PT_OK; nothing else
                        // is parsed and abyKeyboardLayoutOutput stays null.
                        for (int i = 0; i < abyResult.Length; i++)
                        {
                            abyResult[i] = 0;
                        }
                    }

                    
                }
                    
                    
                else
                {
                    try
                    {
                        // Keys are output offsets; each write advances the offset by one, so keys
                        // stay contiguous from 0 and the final copy can read them by index. The
                        // capacity is only a sizing hint taken from the input length.
                        Dictionary<int, byte> dictionarySpareKeyBlob = new Dictionary<int, byte>(abySpareKeyBlob.Length);
                        if (null == dictionarySpareKeyBlob)
                        {
                            enRet = enHS_RETURN_CODES.PT_NULL_OBJECT;
                        }
                        else
                        {

                            // Extract presented blob data
                            byte[] abyCount1 = new byte[4];
                            byte[] abyCount2 = new byte[2];
                            byte byCustom1Number = 0;
                            byte byCustom1Length = 0;
                            byte[] abyCustom1Text = null;
                            byte byCustom2Number = 0;
                            byte byCustom2Length = 0;
                            byte[] abyCustom2Text = null;
                            byte byCustom3Number = 0;
                            byte byCustom3Length = 0;
                            byte[] abyCustom3Text = null;
                            byte byQuestions = 0;
                            byte byMaxQuestions = 0;
                            byte[] abyKeyboardLayoutInput = new Byte[4];
                            // The layout output is allocated only on this parse path; every other
                            // path leaves it null.
                            abyKeyboardLayoutOutput = new Byte[abyKeyboardLayoutInput.Length]; // 4 bytes
                            byte byLenUkp = 0;
                            byte[] abyBiosUkp = null;
                            byte[] abyCount3 = new byte[4];
                            byte[] abyBios2kData = null;

                            if ((null == abyCount1) || (null == abyCount2) || (null == abyKeyboardLayoutInput) || (null == abyCount3) || (null == abyKeyboardLayoutOutput))
                            {
                                enRet = enHS_RETURN_CODES.PT_NULL_OBJECT;
                            }
                            else
                            {
                                try
                                {

                                    // Implicit assignments
                                    // In SK20, abyData1 must be 00000000.
                                    // DP must  not supply a blob with a hard coded 0's in, it is part of their structure.
                                    // So to cover this case, we assume to read it, but ignore it's value, setting it to 00000000 manually.
                                    // In SK20, abyData2[0] must be 00.
                                    // DP must  not supply a blob with a hard coded 0 in, it is part of their structure.
                                    // So to cover this case, we assume to read it, but ignore it's value, setting it to 00 manually.

                                    // Explicit assignments
                                    abyCount2[0] = abySpareKeyBlob[1];
                                    // Input bytes 0 and 1 are stored in reverse order and written
                                    // out in that reversed order, so output byte 4 is input byte 1
                                    // and output byte 5 is input byte 0.
                                    abyCount2[1] = abySpareKeyBlob[0];
                                    byCustom1Number = abySpareKeyBlob[2];
                                    byCustom2Number = abySpareKeyBlob[3];
                                    byCustom3Number = abySpareKeyBlob[4];
                                    // A blob shorter than 12 bytes throws IndexOutOfRangeException
                                    // somewhere in these fixed reads, which the catch below
                                    // reports as PT_INVALIDARG.
                                    byMaxQuestions = abySpareKeyBlob[5];
                                    byQuestions = abySpareKeyBlob[6];
                                    abyKeyboardLayoutInput[0] = abySpareKeyBlob[7];
                                    abyKeyboardLayoutInput[1] = abySpareKeyBlob[8];
                                    abyKeyboardLayoutInput[2] = abySpareKeyBlob[9];
                                    abyKeyboardLayoutInput[3] = abySpareKeyBlob[10];

                                    abyKeyboardLayoutOutput[0] = abyKeyboardLayoutInput[0];
                                    abyKeyboardLayoutOutput[1] = abyKeyboardLayoutInput[1];
                                    abyKeyboardLayoutOutput[2] = abyKeyboardLayoutInput[2];
                                    abyKeyboardLayoutOutput[3] = abyKeyboardLayoutInput[3];

                                    // A zero UKP length is rejected with PT_INVALIDARG and nothing
                                    // further is parsed.
                                    byLenUkp = abySpareKeyBlob[11];
                                    if (0 == byLenUkp)
                                    {
                                        enRet = enHS_RETURN_CODES.PT_INVALIDARG;
                                    }
                                    else
                                    {

                                        abyBiosUkp = new byte[byLenUkp];
                                        if (null == abyBiosUkp)
                                        {
                                            enRet = enHS_RETURN_CODES.PT_NULL_OBJECT;
                                        }
                                        else
                                        {

                                            // Offset 12 is the first byte after the fixed header
                                            // at bytes 0 to 11; nMem then walks forward through
                                            // the rest of the input.
                                            int nMem = 12;
                                            int iByte;
                                            for (iByte = 0; iByte < byLenUkp; iByte++)
                                            {
                                                abyBiosUkp[iByte] = abySpareKeyBlob[nMem];
                                                nMem = nMem + 1;
                                            }

                                            // extract length
                                            for (iByte = 0; iByte < 4; iByte++)
                                            {
                                                // The 4-byte length after the UKP bytes is read by
                                                // BitConverter in machine byte order, little-endian
                                                // on x86 and x64, so 03 00 00 00 means 3.
                                                abyCount3[iByte] = abySpareKeyBlob[nMem];
                                                nMem = nMem + 1;
                                            }

                                            // alloc structure memory
                                            uint dwLenGroup2K = BitConverter.ToUInt32(abyCount3, 0);
                                            // A length larger than what remains in the input lets
                                            // the copy loop below run past the end, which throws
                                            // IndexOutOfRangeException and ends as PT_INVALIDARG;
                                            // a length too large to allocate throws here and ends
                                            // as PT_UNKNOWN.
                                            abyBios2kData = new byte[dwLenGroup2K];
                                            if (null == abyBios2kData)
                                            {
                                                enRet = enHS_RETURN_CODES.PT_NULL_OBJECT;
                                            }
                                            else
                                            {

                                                // extract data
                                                for (iByte = 0; iByte < dwLenGroup2K; iByte++)
                                                {
                                                    abyBios2kData[iByte] = abySpareKeyBlob[nMem];
                                                    nMem = nMem + 1;
                                                }


                                                // The three questions are read in order because each
                                                // call moves nMem past the text it consumed.
                                                // Standard question numbers return PT_FALSE and
                                                // consume nothing, which still lets the next step
                                                // run; any other code skips the remaining questions
                                                // and the output build.
                                                enRet = ExtractCustomQuestion(abySpareKeyBlob, byCustom1Number, ref byCustom1Length, ref abyCustom1Text, ref nMem);
                                                // Logs "NULL" for standard questions, whose text
                                                // stays null.
                                                LogCustomQuestionInformation(abyCustom1Text);
                                                if ((PT_SUCCESS == (uint)enRet) ||
                                                    (enHS_RETURN_CODES.PT_FALSE == enRet))
                                                // ExtractCustomQuestion may return PT_FALSE to indicate a no-op.
                                                {
                                                    enRet = ExtractCustomQuestion(abySpareKeyBlob, byCustom2Number, ref byCustom2Length, ref abyCustom2Text, ref nMem);
                                                    LogCustomQuestionInformation(abyCustom2Text);
                                                }
                                                if ((PT_SUCCESS == (uint)enRet) ||
                                                    (enHS_RETURN_CODES.PT_FALSE == enRet))
                                                // ExtractCustomQuestion may return PT_FALSE to indicate a no-op.
                                                {
                                                    enRet = ExtractCustomQuestion(abySpareKeyBlob, byCustom3Number, ref byCustom3Length, ref abyCustom3Text, ref nMem);
                                                    LogCustomQuestionInformation(abyCustom3Text);
                                                }

                                                if ((PT_SUCCESS == (uint)enRet) ||
                                                    (enHS_RETURN_CODES.PT_FALSE == enRet))
                                                // ExtractCustomQuestion may return PT_FALSE to indicate a no-op.
                                                {
                                                    try
                                                    {
                                                        // copy data into SPARE_KEY_BLOB structure which gets provided
                                                        // to TM driver for creating OEM-defined WMItem entry
                                                        // for authenticating at preboot via spare key.
                                                        // while copying extract questions to send to HostServices
                                                        int iOutputIndex = 0;
                                                        // These four zero bytes reserve the size field,
                                                        // which is overwritten once the total length is
                                                        // known.
                                                        dictionarySpareKeyBlob[iOutputIndex] = (byte)0;
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = (byte)0;
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = (byte)0;
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = (byte)0;
                                                        iOutputIndex++;

                                                        dictionarySpareKeyBlob[iOutputIndex] = abyCount2[0];
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = abyCount2[1];
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = byMaxQuestions;
                                                        iOutputIndex++;
                                                        dictionarySpareKeyBlob[iOutputIndex] = byQuestions;
                                                        iOutputIndex++;
                                                        for (int i = 0; i < abyKeyboardLayoutInput.Length; i++)
                                                        {
                                                            dictionarySpareKeyBlob[iOutputIndex] = abyKeyboardLayoutInput[i];
                                                            iOutputIndex++;
                                                        }

                                                        // The length byte comes from byLenUkp and the bytes
                                                        // from abyBiosUkp, which was allocated with exactly
                                                        // that many, so the two agree.
                                                        dictionarySpareKeyBlob[iOutputIndex] = byLenUkp;
                                                        iOutputIndex++;
                                                        for (int i = 0; i < abyBiosUkp.Length; i++)
                                                        {
                                                            dictionarySpareKeyBlob[iOutputIndex] = abyBiosUkp[i];
                                                            iOutputIndex++;
                                                        }

                                                        // Each question becomes number, length and text; a
                                                        // standard question adds just two bytes, its number
                                                        // and 0.
                                                        enRet = AddCustomQuestionToBlob(dictionarySpareKeyBlob, byCustom1Number, byCustom1Length, abyCustom1Text, ref iOutputIndex);
                                                        if (PT_SUCCESS == (uint)enRet)
                                                        {
                                                            enRet = AddCustomQuestionToBlob(dictionarySpareKeyBlob, byCustom2Number, byCustom2Length, abyCustom2Text, ref iOutputIndex);
                                                        }
                                                        if (PT_SUCCESS == (uint)enRet)
                                                        {
                                                            enRet = AddCustomQuestionToBlob(dictionarySpareKeyBlob, byCustom3Number, byCustom3Length, abyCustom3Text, ref iOutputIndex);
                                                        }

                                                        if (PT_SUCCESS == (uint)enRet)
                                                        {

                                                            // The N-length group goes here, after the questions,
                                                            // although in the input it sat before them.
                                                            for (int i = 0; i < abyCount3.Length; i++)
                                                            {
                                                                dictionarySpareKeyBlob[iOutputIndex] = abyCount3[i];
                                                                iOutputIndex++;
                                                            }
                                                            for (int i = 0; i < abyBios2kData.Length; i++)
                                                            {
                                                                dictionarySpareKeyBlob[iOutputIndex] = abyBios2kData[i];
                                                                iOutputIndex++;
                                                            }
                                                        }

                                                        // convert the length counter output
                                                        if (PT_SUCCESS == (uint)enRet)
                                                        {
                                                            // Example: L = 2, N = 3 and three standard questions
                                                            // give 4 + 8 + 1 + 2 + 6 + 4 + 3 = 28 output bytes,
                                                            // and the size field then becomes 24.
                                                            abyResult = new byte[dictionarySpareKeyBlob.Count];
                                                            if (null == abyResult)
                                                            {
                                                                enRet = enHS_RETURN_CODES.PT_NULL_OBJECT;
                                                            }
                                                            else
                                                            {
                                                                int i;
                                                                for (i = 0; i < abyResult.Length; i++)
                                                                {
                                                                    abyResult[i] = dictionarySpareKeyBlob[i];
                                                                }
                                                                // Overwrite 4-byte blob count that contains the count of the entire
                                                                // blob
                                                                int iBiosBlobSize = abyResult.Length - 4;
                                                                // The size excludes the size field itself and is
                                                                // written in machine byte order, so 24 becomes 18 00
                                                                // 00 00 on little-endian machines;
                                                                // BitConverter.GetBytes of an int returns 4 bytes.
                                                                byte[] abyBiosBlobSize = BitConverter.GetBytes(iBiosBlobSize);
                                                                if (4 != abyBiosBlobSize.Length)
                                                                {
                                                                    enRet = enHS_RETURN_CODES.PT_UNEXPECTED;
                                                                    m_log.LogErrorMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Likely problem with data handling. BIOS Blob length requires more than 4 bytes to hold it.");
                                                                }
                                                                else
                                                                {
                                                                    for (i = 0; i < abyBiosBlobSize.Length; i++)
                                                                    {
                                                                        abyResult[i] = abyBiosBlobSize[i];
                                                                    }
                                                                    enRet = enHS_RETURN_CODES.PT_OK;
                                                                }
                                                            }

                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        m_log.LogErrorMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Likely problem with data handling. Exception: " + ChpqException.GetMessages(ex));
                                                        // Any exception while building the output ends as
                                                        // PT_UNEXPECTED.
                                                        enRet = enHS_RETURN_CODES.PT_UNEXPECTED;
                                                    }

                                                }

                                            }


                                        }



                                    }

                                }


                                catch (IndexOutOfRangeException ex)
                                {
                                    // Reading past the end of a short or inconsistent input blob
                                    // lands here.
                                    m_log.LogErrorMessage(GetType().ToString(), "BiosBlobFromDpBlob", "DP Input blob may not match spec. IndexOutOfRangeException: " + ChpqException.GetMessages(ex));
                                    enRet = enHS_RETURN_CODES.PT_INVALIDARG;
                                }
                                catch (Exception ex)
                                {
                                    m_log.LogErrorMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Unknown error parsing DP's blob. Exception: " + ChpqException.GetMessages(ex));
                                    enRet = enHS_RETURN_CODES.PT_UNKNOWN;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_log.LogErrorMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Unexpected error parsing DP's blob. Exception: " + ChpqException.GetMessages(ex));
                        enRet = enHS_RETURN_CODES.PT_UNEXPECTED;
                    }
                }
            }
            // Any code other than PT_SUCCESS drops abyResult, so callers get either a complete
            // section or null; PT_NOTIMPL and every parse error end with null.
            if (PT_SUCCESS != (uint)enRet)
            {
               abyResult = null;

            }
            m_log.LogTraceOutMessage(GetType().ToString(), "BiosBlobFromDpBlob", "Completed. Result: " + enRet);
            return enRet;
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 little-endian, the encoding StringToByteArray produces, only
        /// for the log line; null logs as "NULL".
        /// </summary>
        private void LogCustomQuestionInformation(byte[] abyFirstCustomQuestion)
        {
            string sFirstCustomQuestion = String.Empty;
            if (null == abyFirstCustomQuestion)
            {
                sFirstCustomQuestion = "NULL";
            }
            else
            {
                sFirstCustomQuestion = System.Text.Encoding.Unicode.GetString(abyFirstCustomQuestion);
            }
            m_log.LogInformationMessage(GetType().ToString(), "LogCustomQuestionInformation", "Custom Question: "  + sFirstCustomQuestion);
        }


        /// <summary>
        /// Appends one question to the output dictionary starting at offset k and leaves k just
        /// after the last byte written. The number and length bytes are always written first; text
        /// follows only when the length is above zero. A positive length with a null or empty text
        /// returns PT_UNEXPECTED after the two header bytes were already written, and
        /// BiosBlobFromDpBlob then stops and discards its output.
        /// </summary>
        private enHS_RETURN_CODES AddCustomQuestionToBlob(Dictionary<int, byte> dictBiosBlob, byte bySecureQuestionNumber, byte byCustomQuestionLength, byte[] abyCustomQuestion, ref int k)
        {
            enHS_RETURN_CODES enRetVal = enHS_RETURN_CODES.PT_OK;
            // update index counter
            // copy data into SPARE_KEY_BLOB structure which gets provided
            // to TM driver for creating OEM-defined WMItem entry
            // for authenticating at preboot via spare key.
     
            try
            {
                dictBiosBlob[k] = bySecureQuestionNumber;
                k++;
                dictBiosBlob[k] = byCustomQuestionLength;
                k++;
                if (byCustomQuestionLength > 0)
                {
                    if (null == abyCustomQuestion)
                    {
                        m_log.LogErrorMessage(GetType().ToString(), "AddCustomQuestionToBlob", "Unexpected. Custom question length is greater than zero, but custom question bytes array is null");
                        enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
                    }
                    else if (abyCustomQuestion.Length == 0)
                    {
                        m_log.LogErrorMessage(GetType().ToString(), "AddCustomQuestionToBlob", "Unexpected. Custom question length is greater than zero, but custom question bytes array length is zero");
                        enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
                    }
                    else
                    {
                        for (int i = 0; i < abyCustomQuestion.Length; i++)
                        {
                            dictBiosBlob[k] = abyCustomQuestion[i];
                            k++;
                        }
                        enRetVal = enHS_RETURN_CODES.PT_OK;
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "AddCustomQuestionToBlob", "Unexpected. Exception: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
            }
    
            return enRetVal;
        }

        /// <summary>
        /// Reads one question's text from the input at iSpareKeyBlobIndex and moves the index past
        /// it. Numbers 0 to 11 are standard questions: length 0, PT_FALSE, index unchanged. Numbers
        /// 101 to 255 are custom: the code scans forward for a zero byte followed by another zero
        /// byte, decodes the bytes before it as UTF-16, re-encodes them into abyCustomQuestion and
        /// sets the length. Numbers 12 to 100 return PT_INVALIDARG.
        /// </summary>
        protected enHS_RETURN_CODES ExtractCustomQuestion(byte[] abySpareKeyBlob, byte bySecureQuestionNumber, ref byte byCustomQuestionLength, ref byte[] abyCustomQuestion, ref int iSpareKeyBlobIndex)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "ExtractCustomQuestion", "Started");
            enHS_RETURN_CODES enRetVal = enHS_RETURN_CODES.PT_OK;
            
            try
            {
                if (bySecureQuestionNumber >= SPAREKEY_QUESTION_LOWERBOUND_STANDARD && bySecureQuestionNumber <= SPAREKEY_QUESTION_UPPERBOUND_STANDARD)
                {
                    byCustomQuestionLength = 0;
                    enRetVal = enHS_RETURN_CODES.PT_FALSE;
                }
                else if (bySecureQuestionNumber >= SPAREKEY_QUESTION_LOWERBOUND_CUSTOM && bySecureQuestionNumber <= SPAREKEY_QUESTION_UPPERBOUND_CUSTOM)
                {
                    // Scan for double-null characters that ends a custom question
                    // This is not an ideal way to communicate this information, however,
                    // this is the current method at the time of implementation

                    int iStartOfThisQuestion = iSpareKeyBlobIndex;
                    // The count ends one more than the distance to the zero pair. For "Hi" stored
                    // as 48 00 69 00 00 00 at offset s, the pair is first seen at s+3 (the high
                    // byte of 'i' and the first terminator byte), so the count is 4 and decoding 4
                    // bytes gives "Hi".
                    int iLenthOfThisQuestion = 0;
                    while (iSpareKeyBlobIndex < abySpareKeyBlob.Length)
                    {
                        iLenthOfThisQuestion = iLenthOfThisQuestion + 1;
                        try
                        {
                            if ((0 == abySpareKeyBlob[iSpareKeyBlobIndex]) && (0 == abySpareKeyBlob[iSpareKeyBlobIndex + 1]))
                            {
                                // Found end of question
                                enRetVal = enHS_RETURN_CODES.PT_OK;
                                break;
                            }
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            // A zero in the last input byte makes the read one past it throw; the
                            // catch sets PT_INVALIDARG, the index then reaches the array end and
                            // the scan stops, so no text is decoded.
                            m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey Question. IndexOutOfRangeException: " + ChpqException.GetMessages(ex));
                            enRetVal = enHS_RETURN_CODES.PT_INVALIDARG;
                        }
                        catch (Exception ex)
                        {
                            m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "Unknown error parsing DP's first SpareKey . Exception: " + ChpqException.GetMessages(ex));
                            enRetVal = enHS_RETURN_CODES.PT_UNKNOWN;
                        }
                        
                        iSpareKeyBlobIndex = iSpareKeyBlobIndex + 1;
                    }

                    string sCustomQuestion = String.Empty;
                    if (PT_SUCCESS == (uint)enRetVal)
                    {
                        enRetVal = GetQuestionString(abySpareKeyBlob, ref sCustomQuestion, iStartOfThisQuestion, iLenthOfThisQuestion);
                    }
                    if (PT_SUCCESS == (uint)enRetVal)
                    {
                        enRetVal = StringToByteArray(sCustomQuestion, ref abyCustomQuestion);
                        if (null != abyCustomQuestion)
                        {
                            // The length byte comes from the re-encoded text, 4 for "Hi"; the
                            // index then moves 3 past where the pair was found, s+3 to s+6 in that
                            // example, the first byte after the terminator.
                            byCustomQuestionLength = (byte)abyCustomQuestion.Length;
                            enRetVal = enHS_RETURN_CODES.PT_OK;
                            // Update Offset to indlude end of question
                            iSpareKeyBlobIndex = iSpareKeyBlobIndex + 3;
                            // We may theoretically exceed hte buffer bounds, so let's
                            // ensure we don't if that happens
                            if (iSpareKeyBlobIndex > abySpareKeyBlob.Length)
                            {
                                // Clamped so that a pair found at the very end leaves the index at
                                // the array length instead of beyond it.
                                iSpareKeyBlobIndex = abySpareKeyBlob.Length;
                            }
                        }
                    }
                }
                else
                {
                    enRetVal = enHS_RETURN_CODES.PT_INVALIDARG;
                }
            }
            catch (Exception ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "Unexpected exception qhile processing custom question: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
            }
        
           m_log.LogTraceOutMessage(GetType().ToString(), "ExtractCustomQuestion", "Ended");

            return enRetVal;
        }



        /// <summary>
        /// Encodes the text as UTF-16 little-endian; a null string gives PT_NULL_OBJECT and a null
        /// array, and ExtractCustomQuestion then returns that code as its own status.
        /// </summary>
        private enHS_RETURN_CODES StringToByteArray(string sCustomQuestion, ref byte[] abyCustomQuestion)
        {
            enHS_RETURN_CODES enRetVal = enHS_RETURN_CODES.PT_OK;
            try
            {
                abyCustomQuestion = System.Text.Encoding.Unicode.GetBytes(sCustomQuestion);
            }
            catch (ArgumentNullException ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey bytes from string. ArgumentNullException: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_NULL_OBJECT;
                abyCustomQuestion = null;
            }
            catch (EncoderFallbackException ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey bytes from string. EncoderFallbackException: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
                abyCustomQuestion = null;
            }

            return enRetVal;
        }

        /// <summary>
        /// Extracts the portion of the abySpareKeyBlob byte array at the offset
        /// iQStart with length iQCount and converts it to a string.
        /// </summary>
        /// <param name="abySpareKeyBlob"></param>
        /// <param name="sCustomQuestion"></param>
        /// <param name="iQStart"></param>
        /// <param name="iQCount"></param>
        /// <returns></returns>
        private enHS_RETURN_CODES GetQuestionString(byte[] abySpareKeyBlob, ref string sCustomQuestion, int iQStart, int iQCount)
        {
            // Starts as PT_UNKNOWN and becomes PT_OK only after decoding succeeds; a start or
            // count outside the array gives PT_INVALIDARG.
            enHS_RETURN_CODES enRetVal = enHS_RETURN_CODES.PT_UNKNOWN;
            try
            {
                sCustomQuestion = System.Text.Encoding.Unicode.GetString(abySpareKeyBlob, iQStart, iQCount);
                m_log.LogInformationMessage(GetType().ToString(), "ExtractCustomQuestion", "Custom question: " + sCustomQuestion);
                enRetVal = enHS_RETURN_CODES.PT_OK;
            }
            catch (ArgumentNullException ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey custom question string. ArgumentNullException: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_NULL_OBJECT;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey custom question string. ArgumentOutOfRangeException: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_INVALIDARG;
            }
            catch (DecoderFallbackException ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "ExtractCustomQuestion", "DP Input blob may not match spec while retrieving SpareKey custom question string. DecoderFallbackException: " + ChpqException.GetMessages(ex));
                enRetVal = enHS_RETURN_CODES.PT_UNEXPECTED;
            }

            return enRetVal;
        }

        /// <summary>
        /// Reads the system policy; only when the read returns 38 is the 2-byte mask 01 00 written,
        /// and that write's status is returned. Any other read failure is logged as information and
        /// reported as PT_SUCCESS, so only a failing write reaches the caller. m_wmi is used
        /// without a null check.
        /// </summary>
        public UInt32 EnsureSystemPolicyIsSet()
        {
            m_log.LogTraceInMessage(GetType().ToString(), "EnsureSystemPolicyIsSet", "Started");
            UInt32 uiRetVal = PT_SUCCESS;
            byte[] abySystemPolicy = null;

            uiRetVal = m_wmi.GetSystemPolicy(out abySystemPolicy);
            if (38 == uiRetVal)
            {
                Byte[] abyPolicyBitmask = { 0x01, 0x00 };
                uiRetVal = m_wmi.SetSystemPolicy(abyPolicyBitmask);
                if (PT_SUCCESS != uiRetVal)
                {
                    m_log.LogErrorMessage(GetType().ToString(), "EnsureSystemPolicyIsSet", "SetSystemPolicy returned 0x" + uiRetVal.ToString("X"));
                }
            }
            else if (PT_SUCCESS != uiRetVal)
            {
                m_log.LogInformationMessage(GetType().ToString(), "EnsureSystemPolicyIsSet", "GetSystemPolicy returned 0x" + uiRetVal.ToString("X"));
                uiRetVal = PT_SUCCESS;
            }
            m_log.LogTraceOutMessage(GetType().ToString(), "EnsureSystemPolicyIsSet", "Completed with 0x" + uiRetVal.ToString("X"));
            return uiRetVal;
        }

        #endregion

        #region Private & Protected Class Methods

        /// <summary>
        /// Reads every user node into a new PTUserData and appends it to m_lstPTUserData. SID,
        /// name, NT domain and full name default to empty when their nodes are missing, and the
        /// token policy comes from GetUserTokenPolicy. A Password token reads the SUK, eUKP and
        /// keyboard layout from the user node, and in TCM_SetUserInput or DA_ActivateDomain
        /// documents a SpareKey token reads the spare-key blob. With bMustHaveKeyboardLayout true,
        /// a user whose layout stays 0 stops the run. Failures are rethrown as ChpqException, and
        /// users added earlier stay listed.
        /// </summary>
        public void ExtractUserData(Boolean bMustHaveKeyboardLayout)
        {
            try
            {
                m_log.LogTraceInMessage(this.GetType().ToString(), "ExtractUserData", "Started");

                // Extract User List
                PTUserData user = null; // Done
                XmlNodeList xnList = m_xDoc.SelectNodes(UserXpath, NSMgr); // Done

                if (null != xnList)
                {
                    // Recreated here if the public field was set to null after construction.
                    if (null == m_lstPTUserData)
                    {
                        m_log.LogInformationMessage(this.GetType().ToString(), "ExtractUserData", "Instantiating m_lstPTUserData");
                        m_lstPTUserData = new List<PTUserData>();

                        if (null != m_lstPTUserData)
                        {
                            m_log.LogInformationMessage(this.GetType().ToString(), "ExtractUserData", "Instantiated m_lstPTUserData");
                        }

                    }

                    foreach (XmlNode xnUser in xnList)
                    {
                        user = new PTUserData();
                        if (null != user)
                        {
                            // Look for SID
                            XmlNode xnSID = xnUser.SelectSingleNode(UserSIDFromUserXpath, NSMgr);

                            if (null != xnSID)
                            {
                                user.m_sSID = xnSID.InnerText;
                            }
                            else
                            {
                                user.m_sSID = String.Empty;
                            }

                            // Look for Username
                            XmlNode xnName = xnUser.SelectSingleNode(UserNameFromUserXpath, NSMgr);

                            if (null != xnName)
                            {
                                user.m_sName = xnName.InnerText;
                            }
                            else
                            {
                                user.m_sName = String.Empty;
                            }

                            // Look for NTDomain
                            XmlNode xnNTDomain = xnUser.SelectSingleNode(UserNTDomainFromUserXpath, NSMgr);

                            if (null != xnNTDomain)
                            {
                                user.m_sNTDomain = xnNTDomain.InnerText;
                            }
                            else
                            {
                                user.m_sNTDomain = String.Empty;
                            }

                            // <Groups>
                            //   <Group>
                            //     <Name>Administrators</Name>
                            //   </Groups>
                            //   <Group>
                            //     <Name>Users</Name>
                            //   </Group>
                            // </Groups>
                            // Not in Use for UUK

                            // Look for User Full Name
                            XmlNode xnUserFullName = xnUser.SelectSingleNode(UserFullNameFromUserXpath, NSMgr);

                            if (null != xnUserFullName)
                            {
                                user.m_sUserFullName = xnUserFullName.InnerText;
                            }
                            else
                            {
                                user.m_sUserFullName = String.Empty;
                            }

                            // Computed before the tokens are walked; Is2009System reads m_wmi, so
                            // m_wmi must be set even though this method only reads XML.
                            user.m_abyPerUserTokenPolicy = this.GetUserTokenPolicy(xnUser, Is2009System());

                            XmlNodeList xnlTokens = xnUser.SelectNodes(TokenFromUserXpath, NSMgr);

                            // After the loop m_sTokenName holds the last token's name, or empty
                            // when that token had no name node.
                            foreach (XmlNode xnToken in xnlTokens)
                            {
                                // Extract Token Name
                                XmlNode xnName2 = xnToken.SelectSingleNode(TokenNameFromTokenXpath, NSMgr);

                                if (null != xnName2)
                                {
                                    user.m_sTokenName = xnName2.InnerText;

                                    // Compared case-insensitively, so "password" and "PASSWORD"
                                    // both match.
                                    if (TokenNameValue.Password.ToLowerInvariant() == user.m_sTokenName.ToLowerInvariant())
                                    {
                                        // SUK
                                        XmlNode xnypNUKP = xnUser.SelectSingleNode(UserSUKFromUserXpath, NSMgr);
                                        // These three nodes are looked up from the user node, not
                                        // from the token, so one Password token anywhere in the
                                        // list is enough. Invalid base64 throws FormatException,
                                        // which aborts the whole extraction through the outer
                                        // catch.
                                        if (null != xnypNUKP)
                                        {
                                            user.m_abySymmetricUserKey = Convert.FromBase64String(xnypNUKP.InnerText);
                                        }

                                        // eUKP
                                        XmlNode xnypUKP = xnUser.SelectSingleNode(this.UserPayloadFromUserXpath, NSMgr);
                                        if (null != xnypUKP)
                                        {
                                            user.m_abyEncryptedUserKeyPayload = Convert.FromBase64String(xnypUKP.InnerText);
                                        }

                                        // Keyboard Layout
                                        XmlNode xnKeyboardLayout = xnUser.SelectSingleNode(UserKeyboardLayFromUserXpath, NSMgr);
                                        if (null != xnKeyboardLayout)
                                        {
                                            // The keyboard layout is set only on this path, so a
                                            // user with no Password token keeps layout 0.
                                            user.m_uiKeyboardLayout = CXmlBase.ConvertKeyboardLayout(xnKeyboardLayout.InnerText);
                                        }
                                    }
                                    // Spare-key data is read only for these two root element
                                    // names; the root name is tested again for every token.
                                    if ((enNodes.TCM_SetUserInput.ToString() == m_xDoc.DocumentElement.Name) || (enNodes.DA_ActivateDomain.ToString() == m_xDoc.DocumentElement.Name))
                                    {
                                        m_log.LogInformationMessage(GetType().ToString(), "ExtractUserData", m_xDoc.DocumentElement.Name.ToString() + " document received.");
                                        if (String.IsNullOrEmpty(user.m_sTokenName))
                                        {
                                            m_log.LogErrorMessage(GetType().ToString(), "ExtractUserData", "Null or empty token name received from XML document.");
                                        }
                                        else if (TokenNameValue.SpareKey.ToLowerInvariant() == user.m_sTokenName.ToLowerInvariant())
                                        {
                                            m_log.LogInformationMessage(GetType().ToString(), "ExtractUserData", TokenNameValue.SpareKey + " token received.");
                                            // Spare Key Blob
                                            XmlNode xnSpareKeyData = xnUser.SelectSingleNode(UserSpareKeyDataFromUserXpath, NSMgr);
                                            if (null == xnSpareKeyData)
                                            {
                                                // This is valid for the Delete operation.
                                                // For the TCM it's an error. Allow it to be
                                                // invalid only if it's a delete operation.
                                                if ((enNodes.TCM_SetUserInput.ToString() == m_xDoc.DocumentElement.Name))
                                                {
                                                    // Only a TCM_SetUserInput document treats a missing
                                                    // data node as a delete; SetPTUserUUK then sends the
                                                    // fixed delete section instead of a converted blob.
                                                    m_log.LogInformationMessage(GetType().ToString(), "ExtractUserData", "Null Spare Key Data provided for Spare Key token. This is a DELETE operation");
                                                    user.m_abySpareKeyBlob = null;
                                                    user.m_bDeleteSpareKey = true;
                                                }
                                                else
                                                {
                                                    m_log.LogErrorMessage(GetType().ToString(), "ExtractUserData", "Null Spare Key Data provided for Spare Key token.");
                                                }
                                            }
                                            else
                                            {
                                                // The explicit cast throws InvalidCastException when
                                                // the first child is a node of another type, and the
                                                // outer catch then aborts the extraction; an element
                                                // with no children yields null and is only logged.
                                                XmlCDataSection xmlcdatasec1 = ((XmlCDataSection)xnSpareKeyData.FirstChild);
                                                if (null == xmlcdatasec1)
                                                {
                                                    m_log.LogErrorMessage(GetType().ToString(), "ExtractUserData", "00000000000000 Null Spare Key Data CDATA section provided for Spare Key token or else the data is not encoded as a CDATA section. This is contrary to spec.");
                                                }
                                                else
                                                {
                                                    string sSpareKeyBlob = xmlcdatasec1.InnerText;
                                                    if (String.IsNullOrEmpty(sSpareKeyBlob))
                                                    {
                                                        m_log.LogErrorMessage(GetType().ToString(), "ExtractUserData", "11111111111111 Null data inside Spare Key Data CDATA section provided for Spare Key token or else the data is not encoded as a CDATA section. This is contrary to spec.");
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // A bad base64 string is handled locally: the error
                                                            // is logged, the blob stays null and extraction goes
                                                            // on, so on SK20 firmware BiosBlobFromDpBlob later
                                                            // produces the 4-byte zero section for this user.
                                                            user.m_abySpareKeyBlob = Convert.FromBase64String(sSpareKeyBlob);
                                                            m_log.LogInformationMessage(GetType().ToString(), "ExtractUserData", "Successfully extracted Spare Key blob as an array of bytes.");
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            m_log.LogErrorMessage(GetType().ToString(), "ExtractUserData", "Error received attempting to convert Spare Key base64 string to byte array. Exception: " + ChpqException.GetMessages(ex));
                                                            user.m_abySpareKeyBlob = null;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    user.m_sTokenName = String.Empty;
                                }
                            }
                            // Checked after all tokens, so the failing user is not added, while
                            // users before it already are.
                            if ((true == bMustHaveKeyboardLayout) && (0 == user.m_uiKeyboardLayout))
                            {
                                m_log.LogCriticalMessage(this.GetType().ToString(), "ExtractUserData", "No keyboard layout provided in XML. Cannot continue.");
                                throw new ChpqException("No keyboard layout provided in XML. Cannot continue.");
                            }
                            m_lstPTUserData.Add(user);
                        }
                        else
                        {
                            m_log.LogErrorMessage(this.GetType().ToString(), "ExtractUserData", "Could not instantiate strUser.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                m_log.LogCriticalMessage(this.GetType().ToString(), "ExtractUserData", "Unable to Extract user data from input XML");
                throw new ChpqException(ex.Message);
            }

            m_log.LogFormatTraceOutMessage(this.GetType().ToString(), "ExtractUserData", "Completed");
        }

        /// <summary>
        /// True when the firmware lacks either UUK or SK20 capability; its only caller here is
        /// ExtractUserData, which passes it to GetUserTokenPolicy.
        /// </summary>
        private bool Is2009System()
        {
            return (!m_wmi.prop_bUUKCapability || !m_wmi.prop_bSK20Capability);
        }

        /// <summary>
        /// Builds a 4-byte per-user policy: byte 0 is the multi-factor rule (1 for or, 0 for and),
        /// byte 1 a mask of enabled tokens (password 1, fingerprint 2, smart card 4), byte 2 zero
        /// and byte 3 one. Example: rule "AND" with password and fingerprint enabled gives 00 03 00
        /// 01. A missing MultiFactorRule node returns null, so SetPTUserUUK reserves only the
        /// 2-byte length slot for the policy.
        /// </summary>
        public byte[] GetUserTokenPolicy(XmlNode xnUser, bool bIs2009System)
        {
            m_log.LogTraceInMessage(this.GetType().ToString(), "GetUserTokenPolicy", "Started");
            m_log.LogInformationMessage(this.GetType().ToString(), "GetUserTokenPolicy", "bIs2009System: " + bIs2009System.ToString());
            byte[] abyUserTokenPolicy = new byte[4]; 
            // Parse Multifactor Rule
            // 0 = &
            // 1 = |

            XmlNode xnMFR = xnUser.SelectSingleNode(pt(enNodes.MultiFactorRule.ToString()), NSMgr);
            if(null == xnMFR)
            {
                m_log.LogFormatErrorMessage(GetType().ToString(), "GetUserTokenPolicy", "MultiFactorRule node not found.  Setting abyUserTokenPolicy to NULL.");
                abyUserTokenPolicy = null;
            }
            else
            {
                // Lowercased so any letter case of "or" and "and" is accepted.
                string sMFR = xnMFR.InnerText.ToLowerInvariant();

                if (bIs2009System)
                {
                    if (IsVersion6OrHigher())
                    {
                        // On a 2009 system whose assembly file version has major part 6 or more,
                        // the XML rule is replaced by "or"; below 6 the XML rule is kept.
                        sMFR = "or";
                        m_log.LogInformationMessage(this.GetType().ToString(), "GetUserTokenPolicy", "Version 6.x, MFR: " + sMFR);
                    }
                    else
                    {
                        m_log.LogInformationMessage(this.GetType().ToString(), "GetUserTokenPolicy", "Version 5.x, MFR: " + sMFR);
                    }
                }
                else
                {
                    m_log.LogInformationMessage(GetType().ToString(), "GetUserTokenPolicy", "Not a 2009 system, MFR: " + sMFR);
                }

                // An unknown rule is logged and leaves byte 0 at its initial 0, the same value as
                // "and".
                if (sMFR == "or")
                {
                    // ||
                    abyUserTokenPolicy[0] = 1;
                }
                else if (sMFR == "and")
                {
                    // &&
                    abyUserTokenPolicy[0] = 0;
                }
                else
                {
                    // Unknown
                    m_log.LogFormatErrorMessage(this.GetType().ToString(), "GetUserTokenPolicy", "Unexpected multi-factor rule '{0}'.", sMFR);
                }
            }
            if (null != abyUserTokenPolicy)
            {
                // Byte 1 is built from token statuses; only a status of "enabled" in any letter
                // case sets a bit, so disabled, invalid and missing tokens add nothing.
                abyUserTokenPolicy[1] = 0;
                // Process Required Sub-Factors
                if ((Byte)enStatusValue.Enabled == (Byte)SelectTokenStatusValue(xnUser, TokenNameValue.Password))
                {
                    abyUserTokenPolicy[1] |= 1;
                }

                if ((Byte)enStatusValue.Enabled == (Byte)SelectTokenStatusValue(xnUser, TokenNameValue.Fingerprint))
                {
                    abyUserTokenPolicy[1] |= 2;
                }

                if ((Byte)enStatusValue.Enabled == (Byte)SelectTokenStatusValue(xnUser, TokenNameValue.SmartCard))
                {
                    abyUserTokenPolicy[1] |= 4;
                }

                // With no enabled token the mask falls back to 1, the password bit, so byte 1 is
                // never sent as zero.
                if (0 == abyUserTokenPolicy[1])
                {
                    abyUserTokenPolicy[1] |= 1;
                }

                // Process Valid Sub-Factors (Since we don't have enough space to pack into
                // the high-byte of the status, we'll create another byte to handle it
                abyUserTokenPolicy[2] = 0;

                // Pad byte (should always be set to 0x01??)
                abyUserTokenPolicy[3] = 1;
            }

            m_log.LogTraceOutMessage(this.GetType().ToString(), "GetUserTokenPolicy", "Completed");
            return abyUserTokenPolicy;
        }

        ///<summary>
        /// Determines if the version of this assembly is at least as high as the numeric value supplied.
        /// If our version is less, false is returned.
        /// Version Bounds: 0 - 255 {Byte.MinValue->Byte.MaxValue}
        ///</summary>
        private bool IsVersionHigherThan(int iMajorVersion)
        {
            // Compares the major part of the executing assembly's file version with the argument
            // using >=, so 6 passes for version 6.0; an exception is logged under the
            // GetUserTokenPolicy label and gives false.
            System.Reflection.Assembly assembly = null;
            bool bRetVal = false;
            try
            {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(assembly.Location);
                if (vi.FileMajorPart >= iMajorVersion)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }
            catch (Exception ex)
            {
                m_log.LogErrorMessage(GetType().ToString(), "GetUserTokenPolicy", "Exception determining assembly version: " + ex.Message);
            }
            return bRetVal;
        }

        private bool IsVersion6OrHigher()
        {
            return IsVersionHigherThan(6);           
        }

        /// <summary>
        /// Same check with a threshold of 7.
        /// </summary>
        private bool IsVersion7OrHigher()
        {
            return IsVersionHigherThan(7);
        }

        /// <summary>
        /// Finds the Status of the token whose Name equals sTokenName under the user node and maps
        /// "enabled" and "disabled" in any letter case to their values. A missing node returns
        /// Invalid without logging; any other text is logged and also returns Invalid. sTokenName
        /// is placed between double quotes in the XPath, so it must not contain a double quote.
        /// </summary>
        private enStatusValue SelectTokenStatusValue(XmlNode xnUser, string sTokenName)
        {
            m_log.LogTraceInMessage(this.GetType().ToString(), "SelectTokenStatusValue", "Started");

            enStatusValue enSV = enStatusValue.Invalid;

            // /LogonParameters/User/Tokens/Token/Status[../Name="[Token name]"]
            XmlNode xnStatus =  xnUser.SelectSingleNode(pt(enNodes.Tokens.ToString()) + "/" +
                                          pt(enNodes.Token.ToString()) + "/" +
                                          pt(enNodes.Status.ToString()) + "[../" +
                                          pt(enNodes.Name.ToString()) + "=\"" +
                                          sTokenName + "\"]", 
                                          NSMgr);

            if (null != xnStatus)
            {
                // Verify validity of value
                string sSV = xnStatus.InnerText.ToLowerInvariant();

                switch (sSV)
                {
                    case "enabled":
                        enSV = enStatusValue.Enabled;
                        break;

                    case "disabled":
                        enSV = enStatusValue.Disabled;
                        break;
                        
                    
                    default:
                        enSV = enStatusValue.Invalid;
                        m_log.LogFormatErrorMessage(this.GetType().ToString(), "SelectTokenStatusValue", "Unexpected token status '{0}' for token '{1}'.", sSV, sTokenName);
                        break;
                }      
            
            }

            m_log.LogTraceOutMessage(this.GetType().ToString(), "SelectTokenStatusValue", "Completed");

            return enSV;
        }

        /// <summary>
        /// Maps eRemove, eAdd and eEdit to 0, 1 and 2, the byte values of the enum itself. Any
        /// other value becomes 0xFF and is logged, because 0xFF is greater than eEdit's value of 2.
        /// </summary>
        public Byte enManageUserActionsToByte(CXmlBaseForBIOSDomain.enManageUserActions eAction)
        {
            Byte byRetVal = (Byte)0xff;

            CXmlBaseForBIOSDomain.enManageUserActions eTemp = eAction;

            switch (eTemp)
            {
                case CXmlBaseForBIOSDomain.enManageUserActions.eAdd:
                    byRetVal = 1;
                    break;

                case CXmlBaseForBIOSDomain.enManageUserActions.eEdit:
                    byRetVal = 2;
                    break;

                case CXmlBaseForBIOSDomain.enManageUserActions.eRemove:
                    byRetVal = 0;
                    break;

                default:
                    byRetVal = (Byte)0xFF;
                    break;
            }
            if (byRetVal > (Byte)CXmlBaseForBIOSDomain.enManageUserActions.eEdit)
            {
                m_log.LogErrorMessage(GetType().ToString(), "enManageUserActionsToByte", "Error converting enumerated enManageUserActions to byte, eAction = " + eAction.ToString() + ", Converted value = 0x" + byRetVal.ToString("X"));
            }
            return byRetVal;
        }


        #endregion

        #region Public Structures
        /// <summary>
        /// These byte values are the ones written as the first byte of the record in SetPTUserUUK.
        /// </summary>
        public enum enManageUserActions : byte
        {
            eRemove = 0x00,
            eAdd = 0x01,
            eEdit = 0x02
        }

        /// <summary>
        /// Per-user record filled by ExtractUserData and read by SetPTUser through its properties.
        /// </summary>
        public class PTUserData
        {
#region Public Class Data
            /// <summary>
            /// String fields start empty and ExtractUserData sets them to empty again when a node
            /// is missing, so they are not null unless assigned null directly.
            /// </summary>
            public string m_sSID = String.Empty;
            public string m_sName = String.Empty;
            public string m_sNTDomain = String.Empty;
            public string m_sWindowsRole = String.Empty;
            public string m_sUserFullName = String.Empty;
            public string m_sTokenName = String.Empty;
            /// <summary>
            /// 0 means no layout was found; ExtractUserData uses that value to enforce
            /// bMustHaveKeyboardLayout.
            /// </summary>
            public uint m_uiKeyboardLayout;
            public byte[] m_abyPerUserTokenPolicy;
            /// <summary>
            /// Null together with m_bDeleteSpareKey true makes SetPTUserUUK send the delete
            /// section; null with false leads to the 4-byte zero section on SK20 firmware.
            /// </summary>
            public byte[] m_abySpareKeyBlob;
            public byte[] m_abyEncryptedUserKeyPayload;
            public byte[] m_abySymmetricUserKey;
            public bool m_bDeleteSpareKey;
#endregion


#region Destructor
            /// <summary>
            /// Runs when the garbage collector finalizes the object, at a time it chooses; passes
            /// each byte array to CHPQEncrypt.SafeZeroMemory and resets the other fields.
            /// </summary>
            ~PTUserData()
            {
                CHPQEncrypt.SafeZeroMemory(ref m_abySymmetricUserKey);
                CHPQEncrypt.SafeZeroMemory(ref m_abyEncryptedUserKeyPayload);
                CHPQEncrypt.SafeZeroMemory(ref m_abySpareKeyBlob);
                CHPQEncrypt.SafeZeroMemory(ref m_abyPerUserTokenPolicy);

                // Simple Data
                this.m_sSID = String.Empty;
                this.m_sName = String.Empty;
                this.m_sNTDomain = String.Empty;
                this.m_sWindowsRole = String.Empty;
                this.m_sUserFullName = String.Empty;
                this.m_sTokenName = String.Empty;
                this.m_uiKeyboardLayout = 0;
            }
#endregion
#region Public Class Properties
            public String prop_sSID
            {
                get
                {
                    return m_sSID;
                }
            }
            public String prop_sUserName
            {
                get
                {
                    return m_sName;
                }
            }
            public String prop_sNTDomain
            {
                get
                {
                    return m_sNTDomain;
                }
            }

            public String prop_sDisplayUserName
            {
                get
                {
                    String sTemp = String.Empty;
                    if (String.Empty == m_sUserFullName)
                    {
                        if ((String.Empty == prop_sNTDomain) && (String.Empty == prop_sUserName))
                        {
                            sTemp = prop_sSID;
                        }
                        else
                        {
                            sTemp = prop_sNTDomain + "\\" + prop_sUserName;
                        }
                    }
                    else
                    {
                        sTemp = m_sUserFullName;
                    }

                    return sTemp;
                }
            }

            /// <summary>
            /// Used by SetPTUser as the user name sent to firmware: full name, else user name, else
            /// empty, cut to the first 20 characters. A 25-character full name keeps its first 20,
            /// and the domain is never included.
            /// </summary>
            public String prop_sDisplayUserName2
            {
                get
                {
                    String sTemp = String.Empty;
                    if (!String.IsNullOrEmpty(m_sUserFullName))
                    {
                        sTemp = m_sUserFullName;
                    }
                    else if (!String.IsNullOrEmpty(this.prop_sUserName))
                    {
                        sTemp = prop_sUserName;
                    }
                    else
                    {
                        sTemp = String.Empty;
                    }

                    // BIOS only supports 20 character max for display user name.
                    // Chop off any extra values if necessary.
                    if (sTemp.Length > 20)
                    {
                        sTemp = sTemp.Substring(0, 20);
                    }

                    return sTemp;
                }
            }

            /// <summary>
            /// Returns the stored array itself, not a copy, so changes made through it affect this
            /// record.
            /// </summary>
            public Byte[] prop_abySUK
            {
                get
                {
                    return m_abySymmetricUserKey;
                }
            }

            public Byte[] prop_abyeUKP
            {
                get
                {
                    return m_abyEncryptedUserKeyPayload;
                }
            }

            public Byte[] prop_abySpareKeyBlob
            {
                get
                {
                    return m_abySpareKeyBlob;
                }
            }
            public Byte[] prop_abyPerUserTokenPolicy
            {
                get
                {
                    return m_abyPerUserTokenPolicy;
                }
            }
#endregion
        }

    #endregion

    }
}
