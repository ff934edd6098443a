/*
 * Reads a host-capabilities document into thirteen boolean properties. Once the base constructors
 * have finished, ProcessCapabilities walks every Capability under SystemCapabilities, and
 * SetCapability maps each Name to a flag, counting a Value as true only when it equals Yes,
 * ignoring case. The parameterless constructor first lets CHostCapabilities query the BIOS, then
 * asks CHostServices for the host's capabilities document, passes it to SetXmlDocument, and throws
 * ChpqXmlException if the request fails. The other constructors read the document left by the base
 * constructor chain.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;

namespace ZenviRen
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CReadHostCapabilities : CHostCapabilities
    {
        #region Class Data
        /// <summary>
        /// Every flag defaults to false and is changed only by SetCapability, so a capability
        /// missing from the document, or carrying any value other than Yes, reads as false.
        /// </summary>
        private bool m_bAuthNext = false;
        private bool m_bCHV = false;
        private bool m_bFingerprint = false;
        private bool m_bFVE = false;
        private bool m_bJavaCard = false;
        private bool m_bK1K2 = false;
        private bool m_bPassword = false;
        private bool m_bPBALegacyJavaCard = false;
        private bool m_bPBALegacyTPM = false;
        private bool m_bSARM = false;
        private bool m_bDisplaySetupPasswordAsBIOSAdminPassword = false;
        private bool m_bPublicWMIPTFormat = false;
        private bool m_bUnicodeBIOSAdminPassword = false;
        #endregion

        #region Constructors
        public bool AuthNext { get { return m_bAuthNext; } }
        /// <summary>
        /// CHV reports the capability named by enCapabilityNameValue.CVH.
        /// </summary>
        public bool CHV { get { return m_bCHV; } }
        public bool Fingerprint { get { return m_bFingerprint; } }
        public bool FVE { get { return m_bFVE; } }
        public bool JavaCard { get { return m_bJavaCard; } }
        public bool K1K2 { get { return m_bK1K2; } }
        public bool Password { get { return m_bPassword; } }
        public bool PBALegacyJavaCard { get { return m_bPBALegacyJavaCard; } }
        public bool PBALegacyTPM { get { return m_bPBALegacyTPM; } }
        public bool SARM { get { return m_bSARM; } }
        public bool DisplaySetupPasswordAsBIOSAdminPassword { get { return m_bDisplaySetupPasswordAsBIOSAdminPassword; } }
        public bool PublicWMIPTFormat { get { return m_bPublicWMIPTFormat; } }
        public bool UnicodeBIOSAdminPassword { get { return m_bUnicodeBIOSAdminPassword; } }

        /// <summary>
        /// Construction order: base() runs InitCapabilities first, so the local BIOS probe and its
        /// possible ChpqException come before the host request below. ProcessCapabilities then
        /// reads the document set here.
        /// </summary>
        public CReadHostCapabilities() : base()
        {
            bool bResultOfGetHostCapabilities = false;

            CHostServices cHostServices = new CHostServices();

            if(cHostServices != null)
            {
                XmlDocument xDocReceiveFromGetHostCapabilities = null;

                // GetB returns the received document through its out parameter. The document is
                // used only on a true result; otherwise the constructor throws and no instance is
                // produced.
                bResultOfGetHostCapabilities = cHostServices.GetB(enHS_GET_CMD.eGET_HOST_CAPABILITIES, out xDocReceiveFromGetHostCapabilities);

                if(bResultOfGetHostCapabilities == true)
                {
                    SetXmlDocument(xDocReceiveFromGetHostCapabilities);
                }
                else
                {
                    throw new ChpqXmlException("Could not retrieve host capabilities from the host");
                }
            }

            ProcessCapabilities();
        }

        public CReadHostCapabilities(XmlDocument xmlDoc) : base(xmlDoc)
        {
            ProcessCapabilities();
        }

        public CReadHostCapabilities(XmlReader xmlReader) : base(xmlReader)
        {
            ProcessCapabilities();
        }

        public CReadHostCapabilities(Stream xmlStream) : base(xmlStream)
        {
            ProcessCapabilities();
        }

        public CReadHostCapabilities(string xmlString) : base(xmlString)
        {
            ProcessCapabilities();
        }

        public CReadHostCapabilities(TextReader xmlTextReader) : base(xmlTextReader)
        {
            ProcessCapabilities();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Capability nodes lacking a Name or Value child are skipped. Nodes are visited in
        /// document order, so when a name appears twice the later value wins; for example, FVE=Yes
        /// followed by FVE=No leaves FVE false.
        /// </summary>
        private void ProcessCapabilities()
        {
            XmlNodeList xnlCapabilityList = Document.SelectNodes(CapabilitiesXpath, NSMgr);
            XmlNode xnName = null;
            XmlNode xnValue = null;
            foreach (XmlNode xncapability in xnlCapabilityList)
            {
                xnName = xncapability.SelectSingleNode(CapabilityNameXpath, NSMgr);
                xnValue = xncapability.SelectSingleNode(CapabilityValueXpath, NSMgr);
                if ((xnName != null) && (xnValue != null))
                    SetCapability(xnName.InnerText, xnValue.InnerText);
            }
        }

        /// <summary>
        /// Both name and value are compared after ToLowerInvariant, so YES, Yes and yes all count
        /// as true, while No, an empty value or Y all give false. The first matching name sets its
        /// flag and returns; a name matching none of the thirteen is ignored.
        /// </summary>
        private void SetCapability(string sName, string sValue)
        {
            bool b = false;
            //do the by straight comparison
            if (sValue.ToLowerInvariant() == enYesNoType.Yes.ToString().ToLowerInvariant())
                b = true;
            else
                b = false;
            //conditionally set capabilities
            if (sName.ToLowerInvariant() == enCapabilityNameValue.AuthNext.ToString().ToLowerInvariant())
            {
                m_bAuthNext = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.CVH.ToString().ToLowerInvariant())
            {
                m_bCHV = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.Fingerprint.ToString().ToLowerInvariant())
            {
                m_bFingerprint = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.FVE.ToString().ToLowerInvariant())
            {
                m_bFVE = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.JavaCard.ToString().ToLowerInvariant())
            {
                m_bJavaCard = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.K1K2.ToString().ToLowerInvariant())
            {
                m_bK1K2 = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.Password.ToString().ToLowerInvariant())
            {
                m_bPassword = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.PBALegacyJavaCard.ToString().ToLowerInvariant())
            {
                m_bPBALegacyJavaCard = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.PBALegacyTPM.ToString().ToLowerInvariant())
            {
                m_bPBALegacyTPM = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.SARM.ToString().ToLowerInvariant())
            {
                m_bSARM = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.DisplaySetupPasswordAsBIOSAdminPassword.ToString().ToLowerInvariant())
            {
                m_bDisplaySetupPasswordAsBIOSAdminPassword = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.PublicWMIPTFormat.ToString().ToLowerInvariant())
            {
                m_bPublicWMIPTFormat = b;
                return;
            }
            if (sName.ToLowerInvariant() == enCapabilityNameValue.UnicodeBIOSAdminPassword.ToString().ToLowerInvariant())
            {
                m_bUnicodeBIOSAdminPassword = b;
                return;
            }
        }

        #endregion

        #region Private XpathProperties
        /// <summary>
        /// The path is anchored at the document element's own name, as
        /// root/SystemCapabilities/Capability with each part passed through pt, and is evaluated
        /// from the document node. If building it throws, for example when Document or its root is
        /// null, it falls back to a descendant search for Capability under any SystemCapabilities.
        /// </summary>
        public string CapabilitiesXpath
        {
            get
            {
                string sResult = string.Empty;

                try
                {
                    sResult = pt(Document.DocumentElement.Name) 
                                   + "/" 
                                   + pt(enNodes.SystemCapabilities.ToString()) 
                                   + "/" 
                                   + pt(enNodes.Capability.ToString());
                }
                catch
                {
                    sResult = "//" + pt(enNodes.SystemCapabilities.ToString()) + "/" + pt(enNodes.Capability.ToString());
                }
                return sResult;
            }
        }
        /// <summary>
        /// The Name and Value paths are relative and are evaluated from each Capability node in
        /// ProcessCapabilities.
        /// </summary>
        public string CapabilityNameXpath
        {
            get
            {
                string sResult = string.Empty;

                sResult = pt(enNodes.Name.ToString());

                return sResult;
            }
        }
        public string CapabilityValueXpath
        {
            get
            {
                string sResult = string.Empty;

                sResult = pt(enNodes.Value.ToString());

                return sResult;
            }
        }
        #endregion
    }
}
