/*
 * Builds the host-capabilities output document from local BIOS data. An embedded template is
 * loaded, then one Capability element with Name and Value children is written under
 * SystemCapabilities for each feature flag that CBiosWmi reports. Every constructor runs its base
 * constructor and then InitCapabilities, which loads the template, calls GetCapabilities and
 * throws if that reports any error, so a constructed instance has already probed the BIOS.
 * GetCapabilities writes each flag through AddCapabilityNameValueNode, which reuses an existing
 * Capability with the same name, so writing a name twice updates its value. When the global policy
 * enables XML saving, the finished document is also written to the logging folder.
 */
using System;
using AlleLio.PTLog;
using AlleLio.GalraRo;
using AlleLio.PTPolicy;
using AlleLio.GalraRo.Xml;
using AlleLio.ZenviRen;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using ZenviRen;

namespace ZenviRen
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CHostCapabilities : CHS_GetHostCapabilitiesOutput
    {
        #region Local Class Data
        private const int iByteZeroOffset   = 0;  // Byte 0 offset
        private const int iByteTwoOffset    = 2;  // Byte 2 offset

        #region Constructors 7 patterns
        /// <summary>
        /// After the base constructor has taken the input, InitCapabilities loads the template,
        /// hands it to SetXmlDocument and writes the BIOS capabilities.
        /// </summary>
        public CHostCapabilities(XmlDocument xDoc) : base(xDoc)
        {
            InitCapabilities();
        }

        public CHostCapabilities(XmlReader xReader) : base(xReader)
        {
            InitCapabilities();
        }

        public CHostCapabilities(Stream stream) : base(stream)
        {
            InitCapabilities();
        }

        public CHostCapabilities(string s) : base(s)
        {
            InitCapabilities();
        }

        public CHostCapabilities(TextReader reader) : base(reader)
        {
            InitCapabilities();
        }

        #endregion
        #endregion

        #region Class Data Members
        /// <summary>
        /// Field initializers run before the base constructor, so the policy and log already exist
        /// when any constructor reaches InitCapabilities.
        /// </summary>
        CPTPolicy cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
        private CPTLog m_Log = CPTLog.GetLog();
        /// <summary>
        /// Stays empty unless InitCapabilities fills it through CPTLog.SetLoggingLocation while XML
        /// saving is enabled. GetCapabilities saves the document only when this is non-empty.
        /// </summary>
        private string m_LogggingLocation = string.Empty;
        #endregion

        #region Constructors

        public CHostCapabilities()
        {
            InitCapabilities();
        }

        /// <summary>
        /// Order matters here: the logging location is resolved before GetCapabilities might save
        /// to it, and the template is set as the document before capabilities are added under its
        /// SystemCapabilities node. Any status other than eNoError, including eGenFailure from a
        /// caught exception, becomes a ChpqException, so construction fails rather than yielding a
        /// partly filled object.
        /// </summary>
        protected void InitCapabilities()
        {
            Init();

            if (cPTPolicy.BIsSavingXMLEnabled)
            {
                // The field is passed by ref so the logger can write the folder into it; when
                // saving is off it stays empty and no file is written.
                CPTLog.SetLoggingLocation(ref m_LogggingLocation);
            }

            m_Log.LogTraceInMessage(GetType().ToString(), "Constructor, InitCapabilities()", "Started");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(AlleLio.ZenviRen.Properties.Resources.HS_GetHostCapabilitiesOutput);
            SetXmlDocument(xmlDoc);

            if (GetCapabilities() != (int)enHSError.eNoError)
            {
                throw new ChpqException("Unable to Get Host Capabilities");
            }

            m_Log.LogTraceOutMessage(GetType().ToString(), "Constructor, Init()", "Completed");
        }
        #endregion

        #region Class Properties & Methods

        /// <summary>
        /// Descendant path to the SystemCapabilities element, built as "//" plus the pt result for
        /// the node name. Any exception while building it yields an empty string instead of
        /// propagating. The capability paths that follow use the same pattern with their own names.
        /// </summary>
        public string sSystemCapabilitiesXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//" 
                                    + pt(enNodes.SystemCapabilities.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sAuthNextXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//" 
                                    + pt(enCapabilityNameValue.AuthNext.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sSARMXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//" 
                                    + pt(enCapabilityNameValue.SARM.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sFVEXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//" 
                                    + pt(enCapabilityNameValue.FVE.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }


        public string sPBALegacyTPMXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult = "//"
                                    + pt(enCapabilityNameValue.PBALegacyTPM.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sPBALegacyJavaCardXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =   "//"
                                    + pt(enCapabilityNameValue.PBALegacyJavaCard.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sCVHXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//"
                                    + pt(enCapabilityNameValue.CVH.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        public string sK1K2Xpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult =       "//" 
                                    + pt(enCapabilityNameValue.K1K2.ToString());
                }
                catch
                {
                    sResult = string.Empty;
                }

                return sResult;
            }
        }

        /// <summary>
        /// This looks at the returned active capabilities and makes sure that there all mutual exclusive products are set
        /// If not it will set the active capabilities because IXVEVO PT needs this information
        /// </summary>
        /// <returns></returns>
        public int GetCapabilities()
        {
            m_Log.LogTraceInMessage(GetType().ToString(), "GetCapabilities", "Started");

            // The status starts as a failure and becomes eNoError only once the BIOS object
            // exists. The outer catch overrides it with eGenFailure, so the caller sees eNoError
            // only when every write ran without throwing.
            int iErrorReturned = (int)enHSError.eErrorInDetermineHostCapabilities;

            try
            {
                // The BIOS object is created once and each of its flags is read once below; an
                // exception from its constructor lands in the outer catch.
                ZenviRen.GalraRo.NET.BIOS.CBiosWmi cBios = new ZenviRen.GalraRo.NET.BIOS.CBiosWmi(false);

                if (cBios != null)
                {
                    iErrorReturned = (int)enHSError.eNoError;

                    // Legacy branch: AuthNext is written as No without consulting the BIOS, and
                    // only FVE, the two PBA legacy flags and CVH are reported, each always as Yes
                    // or No. For example, a legacy BIOS with FVE and CVH support yields
                    // AuthNext=No, FVE=Yes, PBALegacyTPM=No, PBALegacyJavaCard=No and CVH=Yes.
                    if (cBios.BLegacyBIOS)
                    {
                        m_Log.LogInformationMessage(GetType().ToString(), "GetCapalities", "System is prior to 2008");

                        AddCapabilityNameValueNode(enNodes.AuthNext.ToString(), enYesNoType.No.ToString());

                        if (cBios.bFVECapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.FVE.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.FVE.ToString(), enYesNoType.No.ToString());

                        if (cBios.bLegacyTPMCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.PBALegacyTPM.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.PBALegacyTPM.ToString(), enYesNoType.No.ToString());
                        
                        if (cBios.bLegacyJavaCardCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.PBALegacyJavaCard.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.PBALegacyJavaCard.ToString(), enYesNoType.No.ToString());

                        if (cBios.bCVHCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.CVH.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.CVH.ToString(), enYesNoType.No.ToString());
                    }
                    else
                    {
                        // Non-legacy branch: AuthNext, CVH, SARM and FVE are always written as Yes
                        // or No, with SARM taking its value from bHPSpareKeyCapability.
                        if (cBios.bAuthNextSupported)
                            AddCapabilityNameValueNode(enNodes.AuthNext.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enNodes.AuthNext.ToString(), enYesNoType.No.ToString());

                        if (cBios.bCVHCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.CVH.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.CVH.ToString(), enYesNoType.No.ToString());

                        if (cBios.bHPSpareKeyCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.SARM.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.SARM.ToString(), enYesNoType.No.ToString());

                        if (cBios.bFVECapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.FVE.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.FVE.ToString(), enYesNoType.No.ToString());

                        // Password, Fingerprint and JavaCard are written only when supported, so
                        // an unsupported one is absent from the document rather than set to No.
                        // CReadHostCapabilities leaves the matching flag false in that case.
                        if (cBios.bPasswordCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.Password.ToString(), enYesNoType.Yes.ToString());

                        if (cBios.bFingerprintCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.Fingerprint.ToString(), enYesNoType.Yes.ToString());
                                                
                        if (cBios.bJavaCardCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.JavaCard.ToString(), enYesNoType.Yes.ToString());

                        // The last three flags are again always written as Yes or No.
                        if (cBios.BDisplaySetupPasswordAsBIOSAdminPasswordCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.DisplaySetupPasswordAsBIOSAdminPassword.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.DisplaySetupPasswordAsBIOSAdminPassword.ToString(), enYesNoType.No.ToString());

                        if (cBios.BPublicWMIPTFormatCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.PublicWMIPTFormat.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.PublicWMIPTFormat.ToString(), enYesNoType.No.ToString());

                        if (cBios.BUnicodeBIOSAdminPasswordCapability)
                            AddCapabilityNameValueNode(enCapabilityNameValue.UnicodeBIOSAdminPassword.ToString(), enYesNoType.Yes.ToString());
                        else
                            AddCapabilityNameValueNode(enCapabilityNameValue.UnicodeBIOSAdminPassword.ToString(), enYesNoType.No.ToString());
                    }

                    // Saving needs both the policy switch and a resolved folder, and the file name
                    // is appended after a backslash. A save failure is logged and swallowed, so it
                    // does not change the returned status.
                    if (cPTPolicy.BIsSavingXMLEnabled && m_LogggingLocation != string.Empty)
                    {
                        try
                        {
                            m_xDoc.Save(m_LogggingLocation + "\\HS_GetCapabilitiesOutput.xml");
                        }
                        catch (System.Exception e)
                        {
                            m_Log.LogErrorMessage(GetType().ToString(), "GetCapabilities()", "Exception saving " + m_LogggingLocation + "HS_GetCapabilitiesOutput.xml: " + ChpqException.GetMessages(e));
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception, including one thrown partway through the writes, turns the result
                // into eGenFailure; writes already made remain in the document.
                iErrorReturned = (int)enHSError.eGenFailure;
                string sMsg = "Exception occurred: " + e.Message;
                m_Log.LogCriticalMessage(GetType().ToString(), "GetCapabilities", sMsg);
            }

            // The status is logged in hexadecimal.
            m_Log.LogTraceOutMessage(GetType().ToString(), "GetCapabilities", "Completed with " + iErrorReturned.ToString("X"));

            return iErrorReturned;
        }

        /// <summary>
        /// Finds or adds a token element through AddTokenNameNode and ensures it has a Name child
        /// holding the token name. An existing Name child is reused and overwritten, and nothing
        /// happens when AddTokenNameNode returns null.
        /// </summary>
        public void AddToken(XmlNode xnParentNode, string sTokenName)
        {
            XmlNode xnMainNode = AddTokenNameNode(xnParentNode, sTokenName);

            if (xnMainNode != null)
            {
                XmlNode xnTokenNameNode = xnMainNode.SelectSingleNode(pt(enNodes.Name.ToString()), NSMgr);

                if (xnTokenNameNode == null)
                {
                    // The new element uses the same namespace URI as every other element this
                    // class creates.
                    xnTokenNameNode = m_xDoc.CreateElement(enNodes.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                    xnMainNode.AppendChild(xnTokenNameNode);
                }

                if (xnTokenNameNode != null)
                    xnTokenNameNode.InnerText = sTokenName;
            }
        }

        /// <summary>
        /// Finds the Capability whose Name child equals sCapabilityName; for the name FVE the
        /// expression is "//" + pt(Capability) + "[" + pt(Name) + "=\"FVE\"]". Because the path
        /// starts with "//", the search covers the whole document the parent belongs to, not just
        /// the parent's subtree, and the first match in document order wins. The name is placed
        /// between double quotes as given, so a name containing a double quote breaks the
        /// expression and SelectSingleNode throws XPathException.
        /// </summary>
        public XmlNode GetCapabilityNode(XmlNode xnParentNode, string sCapabilityName)
        {
            XmlNode xnCapabilityNode = xnParentNode;

            XmlNode xnCapabilityValueNode = xnCapabilityNode.SelectSingleNode("//"
                                                                                + pt(enNodes.Capability.ToString())
                                                                                + "["
                                                                                + pt(enNodes.Name.ToString())
                                                                                + "=\""
                                                                                + sCapabilityName
                                                                                + "\"]"
                                                                            , NSMgr
                                                                            );

            return xnCapabilityValueNode;

        }

        /// <summary>
        /// Uses the same lookup, but first locates SystemCapabilities and returns null without
        /// searching when that element is missing.
        /// </summary>
        public XmlNode GetCapabilityNode(string sCapabilityName)
        {
            XmlNode nodeToBeReturned = null;

            XmlNode xnSystemCapabilityNode = GetSystemCapabilityParentNode();

            if (xnSystemCapabilityNode != null)
            {
                XmlNode xnCapabilityNode = xnSystemCapabilityNode;

                nodeToBeReturned = xnCapabilityNode.SelectSingleNode("//"
                                                                        + pt(enNodes.Capability.ToString())
                                                                        + "["
                                                                        + pt(enNodes.Name.ToString())
                                                                        + "=\""
                                                                        + sCapabilityName
                                                                        + "\"]"
                                                                    , NSMgr
                                                                    );
            }

            return nodeToBeReturned;
        }

        /// <summary>
        /// Updates or inserts one capability. It reuses the Capability with this name if one
        /// exists, otherwise creates one under SystemCapabilities, then sets its Name and Value
        /// children. It returns the Capability element, or null when m_xDoc has no
        /// SystemCapabilities element, in which case nothing is written. Calling it with FVE first
        /// as Yes and then as No leaves a single FVE Capability whose Value is No.
        /// </summary>
        public XmlNode AddCapabilityNameValueNode(string sCapabilityName, string sCapabilityValue)
        {
            XmlNode nodeToBeReturned = null;

            XmlNode xnSystemCapabilityNode = GetSystemCapabilityParentNode();

            if (xnSystemCapabilityNode != null)
            {
                nodeToBeReturned = GetCapabilityNode(xnSystemCapabilityNode, sCapabilityName);

                if (nodeToBeReturned == null)
                {
                    nodeToBeReturned = m_xDoc.CreateElement(enNodes.Capability.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");

                    if (nodeToBeReturned != null)
                        xnSystemCapabilityNode.AppendChild(nodeToBeReturned);
                }

                XmlNode xnCapabilityNode = nodeToBeReturned;

                if (nodeToBeReturned != null)
                {
                    // AppendChild on a node already in the tree moves it, so this places the
                    // capability last among the children of SystemCapabilities, and a match found
                    // elsewhere in the document is moved under SystemCapabilities. For a newly
                    // created node, the earlier append has already placed it there.
                    xnSystemCapabilityNode.AppendChild(nodeToBeReturned);

                    AddNameNode(xnCapabilityNode, sCapabilityName);
                    AddValueNode(xnCapabilityNode, sCapabilityValue);
                }
            }

            return nodeToBeReturned;
        }

        /// <summary>
        /// Looks up SystemCapabilities in m_xDoc by the descendant path and returns null when it is
        /// absent.
        /// </summary>
        private XmlNode GetSystemCapabilityParentNode()
        {
            XmlNode xnSystemCapabilityNode = m_xDoc.SelectSingleNode(sSystemCapabilitiesXpath, NSMgr);

            return xnSystemCapabilityNode;
        }

        /// <summary>
        /// AddNameNode and AddValueNode follow one rule: reuse the first matching child, creating
        /// it if missing, and replace its text, so repeated calls never add a second Name or Value.
        /// </summary>
        private XmlNode AddNameNode(XmlNode xnParentNode, string sName)
        {
            XmlNode xnNameNode = xnParentNode.SelectSingleNode(pt(enNodes.Name.ToString()), NSMgr);

            if (xnNameNode == null)
            {
                xnNameNode = m_xDoc.CreateElement(enNodes.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                xnParentNode.AppendChild(xnNameNode);
            }

            xnNameNode.InnerText = sName;

            return xnNameNode;
        }

        private XmlNode AddValueNode(XmlNode xnParentNode, string sValue)
        {
            XmlNode xnValueNode = xnParentNode.SelectSingleNode(pt(enNodes.Value.ToString()), NSMgr);

            if (xnValueNode == null)
            {
                xnValueNode = m_xDoc.CreateElement(enNodes.Value.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                xnParentNode.AppendChild(xnValueNode);
            }

            xnValueNode.InnerText = sValue;

            return xnValueNode;
        }
        #endregion
    }
}
