using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using AlleLio.PTPolicy;
using AlleLio.PTLog;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// PTSupportedKeyboards schema FORMAT is
    /// <PTSupportedKeyboards>
    ///  <KeyboardLayout>
    ///		<Name>[keyboard_layout_name]</Name>
    ///		<Text>[keyboard_layout_text]</Text>
    ///  </KeyboardLayout>
    ///  <KeyboardLayout>
    /// </PTSupportedKeyboards>
    /// </summary>
    [ComVisible(false)]
    public class CPTSupportedKeyboards : CXmlBase
    {
        #region Local Data

        // store the global policy settings, which allow whether or not to save the RAW XML
        private CPTPolicy cPTPolicy;
        /// <summary>
        /// Stays false unless the global policy enables it, so Save writes nothing by default.
        /// </summary>
        private bool bIsSavingXMLAllowed = false;
        #endregion

        #region private Methods
        
        /// <summary>
        /// Loads each embedded XSD and registers it through the base class, since this class's own
        /// public AddSchema overloads always throw.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument docSchema = null;

            string[] xsds =
            {
                Resources.PTSupportedKeyboards,
                Resources.HP_PT_DAT_Types
            };

            foreach (string sxsd in xsds)
            {
                docSchema = new XmlDocument();
                // A malformed embedded schema throws here and aborts construction.
                docSchema.LoadXml(sxsd);
                base.AddSchema(docSchema);
            }
        }

        // at the end of the object, save off the xml file for the logging for debugging purpose
        string m_logggingLocation = string.Empty;

        #endregion

        #region constructor/destructor
        //*****************************************************************************************
        public CPTSupportedKeyboards()
        {
            #region stuff for logging
                // Finds the logging location, if we're allowed
                cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
                // Read once at construction; a policy change afterwards does not affect this
                // instance.
                bIsSavingXMLAllowed = cPTPolicy.BIsSavingXMLEnabled;
                if (bIsSavingXMLAllowed)
                {
                    // The location is only resolved when saving is allowed, so m_logggingLocation
                    // stays empty otherwise and Save never uses it.
                    CPTLog.SetLoggingLocation(ref m_logggingLocation);
                }
            #endregion
                        
            // Schemas must be registered before the document is built and validated.
            AddSchema();

            //
            // construct the PTSupportedKeyboards xml, and save offthe xml txt
            //
                string fileName = string.Empty;
            //
            // create PTSupportedKeyboards document
            //
                XmlDocument doc = new XmlDocument();
                // Starts from the embedded template data, which lists layouts with a Supported
                // flag.
                doc.LoadXml(Resources.PTSupportedKeyboardsData);
                // The file name is only used for the optional debug copy written by Save.
                fileName = "PTSupportedKeyboardsBIOSNotCalled.xml";
            SetXmlDocument(doc);
            
            //
            // remove keyboards that are not supported
            //
            doc = PurgeUnsupportedNodes();
            // Each step returns the same m_xDoc it edited in place, so re-setting keeps the base
            // class consistent after every pass.
            SetXmlDocument(doc);

            //
            // localize the keyboard language
            //
            doc = LocalizeTextNodes();
            // Localizing runs after purging so the registry is only queried for layouts that stay
            // in the list.
            SetXmlDocument(doc);
            
            //
            // only write out to xml file if specified in the PT's CPTPolicy class (pt_policy.xml)
            //
            Save(this.Document, fileName);
        }
                

        //*****************************************************************************************
        /// <summary>
        /// localize the text nodes
        /// </summary>
        private XmlDocument LocalizeTextNodes()
        {
            // An empty or missing document is returned unchanged rather than queried.
            if ((m_xDoc != null) && (m_xDoc.OuterXml != String.Empty))
            {
                XmlNodeList hplpNodes = Document.SelectNodes(pt("PTSupportedKeyboards") + "/" +
                    pt("KeyboardLayout"), NSMgr);
                if (hplpNodes != null)
                {
                    XmlNode node = null;
                    XmlNode foundTextNode = null;
                    string localizedString = String.Empty;

                    foreach (XmlNode nd in hplpNodes)
                    {
                        node = nd.SelectSingleNode(pt(enSupportedKeyboardNodes.Name.ToString()), NSMgr);
                        if (node != null)
                        {
                            // Looks up the display name by the layout name, for example 00000409.
                            localizedString = GetLocalizedKeyboardText(node.InnerText);

                            foundTextNode = nd.SelectSingleNode(pt(enSupportedKeyboardNodes.Text.ToString()), NSMgr);
                            // When localization fails the Text node keeps the template's text
                            // instead of being blanked.
                            if ((foundTextNode != null) && (! String.IsNullOrEmpty(localizedString)))
                            {
                                foundTextNode.InnerText = localizedString;
                            }
                        }
                    }
                }
            }

            return m_xDoc;
        }

        //*****************************************************************************************
        /// <summary>
        /// purge out the nodes that are tagged "no" for the "Supported" Node
        /// </summary>
        private XmlDocument PurgeUnsupportedNodes()
        {
            // Same empty-document guard as LocalizeTextNodes; nothing is removed in that case.
            if ((m_xDoc != null) && (m_xDoc.OuterXml != String.Empty))
            {                
                XmlNodeList hplpNodes = Document.SelectNodes(pt("PTSupportedKeyboards") + "/" +
                    pt("KeyboardLayout"), NSMgr);
                if (hplpNodes != null)
                {
                    XmlNode node = null;

                    XmlNode[] ndArray = new XmlNode[hplpNodes.Count];
                    for (int i = 0; i < ndArray.Length; i++)
                    {
                        ndArray[i] = hplpNodes[i];
                    }

                    foreach (XmlNode nd in ndArray)
                    {
                        node = nd.SelectSingleNode(pt("Supported"), NSMgr);
                        // Matching is case-insensitive, so "No", "no" and "NO" all purge the
                        // layout; a missing Supported node keeps it.
                        if ((node != null) &&
                            (node.InnerText != null) &&
                            (node.InnerText.ToLowerInvariant() == enYesNoType.No.ToString().ToLowerInvariant()))
                        {
                            //
                            // remove the current node from the nodelist since it is not supported
                            //
                            nd.ParentNode.RemoveChild(nd);
                        }
                    }
                }
            }

            return m_xDoc;
        }

        //*****************************************************************************************
        /// <summary>
        /// write the document out to the specified file
        /// </summary>
        private void Save(XmlDocument xDocIn, string sFilename)
        {
            //
            // only write out to xml file if specified in the PT's CPTPolicy class (pt_policy.xml)
            //
            if (bIsSavingXMLAllowed && (sFilename != null) && (sFilename != String.Empty))
            {
                try
                {
                    // With an empty logging location this becomes a path starting with a
                    // backslash.
                    string strFileName = m_logggingLocation + "\\" + sFilename;
                    // Any I/O failure is swallowed below so debug logging can never break
                    // construction.
                    xDocIn.Save(strFileName);
                }
                catch
                { // never advertise logging errors
                } 
            }
        }

        /// <summary>
        /// Build a XmlDoc from a string collection of keyboard layouts.
        /// </summary>
        /// <param name="sColKeyboards">A string collection of keyboard layouts.</param>
        /// <returns>A PTSupportedKeyboards data document build from the input string collection.</returns>
        private XmlDocument ConstructPTSupportedKeyboardsData(StringCollection sColKeyboards)
        {
            // Create a PTSupportedKeyboards data document based on string collection.
            XmlDocument tempDoc = new XmlDocument();

            try
            {
                // Declares UTF-8 so localized layout names in other scripts survive serialization.
                XmlDeclaration xmldecl = tempDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                if (xmldecl != null)
                {
                    tempDoc.AppendChild(xmldecl);
                }

                // Every element is created in the same namespace so the document matches the
                // schema's target namespace.
                XmlElement xmlSupportedKeyboardsElem = tempDoc.CreateElement(enSupportedKeyboardNodes.PTSupportedKeyboards.ToString(),
                    "schemas-hp-com.ProtectTools.PluginTemplate");
                if (xmlSupportedKeyboardsElem != null)
                {
                    tempDoc.AppendChild(xmlSupportedKeyboardsElem);
                }
            }
            catch
            {
                throw;
            }

            XmlElement xmlKeyboardLayoutElem = null;
            XmlElement xmlNameElem = null;
            XmlElement xmlTextElem = null;

            // Loop through string collection to see which keyboard layouts are supported
            foreach (string strLayout in sColKeyboards)
            {
                xmlKeyboardLayoutElem = tempDoc.CreateElement(enSupportedKeyboardNodes.KeyboardLayout.ToString(),
                    "schemas-hp-com.ProtectTools.PluginTemplate");
                if (xmlKeyboardLayoutElem != null)
                {
                    xmlNameElem = tempDoc.CreateElement(enSupportedKeyboardNodes.Name.ToString(),
                        "schemas-hp-com.ProtectTools.PluginTemplate");
                    if (xmlNameElem != null)
                    {
                        // Uppercased so hex digits compare consistently, for example 0000040a
                        // becomes 0000040A.
                        xmlNameElem.InnerText = strLayout.ToUpperInvariant(); // construct hex in format like 00000409
                        xmlKeyboardLayoutElem.AppendChild(xmlNameElem);
                    }
                    else
                    {
                        throw new ChpqXmlException("Failed to construct a Name node in building keyboard layout information from input string collection.");
                    }

                    xmlTextElem = tempDoc.CreateElement(enSupportedKeyboardNodes.Text.ToString(),
                        "schemas-hp-com.ProtectTools.PluginTemplate");
                    if (xmlTextElem != null)
                    {
                        // May be empty when the registry has no display name; the Text node is
                        // still added.
                        xmlTextElem.InnerText = GetLocalizedKeyboardText(strLayout);
                        xmlKeyboardLayoutElem.AppendChild(xmlTextElem); // something like "U.S. English"
                    }
                    else
                    {
                        throw new ChpqXmlException("Failed to construct a Name node in building keyboard layout information from input string collection.");
                    }

                    // Append node to keyboards node
                    tempDoc.DocumentElement.AppendChild(xmlKeyboardLayoutElem);
                }
                else
                {
                    // Any failure aborts the whole build; a partially built document is never
                    // returned.
                    throw new ChpqXmlException("Failed to construct a KeyboardLayout node in building keyboard layout information from input string collection.");
                }
            }

            // An empty collection yields a root element with no KeyboardLayout children.
            return tempDoc;
        }

        //*****************************************************************************************
        /// <summary>
        /// 1. the keyboard layout name doesn't actually map to the localized keyboard layout
        /// 1. the registry location serves
        /// for
        /// 00000409
        /// the registry key value looks like 
        /// @C:\Windows\system32\input.dll,-5054
        /// From:  http://msdn.microsoft.com/en-us/library/dd373828(VS.85).aspx
        /// Whe you specify a resource in a "name" element of a
        /// .inx file, you specify a module name, as in the current
        /// "Resource" element, followed by a comma and then a '_numeric value'. If
        /// the numeric value is negative (as in this example),
        /// it represents a resource identifier in the specified module.
        /// </summary>
        /// <remarks>
        /// HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Keyboard Layouts
        /// </remarks>
        private string GetLocalizedKeyboardText(string sKeyboardLayout)
        {
            // Every failure path returns an empty string and never throws for a missing key or
            // value.
            string retLocalizedText = string.Empty;
            // Display names longer than 254 characters plus terminator are truncated or fail to
            // load.
            int intOutBufSize = 255;
            StringBuilder strBuilder = new StringBuilder(intOutBufSize);
            string strResourceLocation = null;
            Object regValue = null;

            // The subkey name comes straight from the layout name, so an unknown layout just gives
            // a null key.
            Microsoft.Win32.RegistryKey regkey =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Keyboard Layouts\\" + sKeyboardLayout);

            if (regkey != null)
            {
                regValue = regkey.GetValue("Layout Display Name");
                if (regValue != null)
                {
                    strResourceLocation = regValue.ToString();

                    // 
                    // retrieve the resource string from the registry key value
                    //
                    if (!string.IsNullOrEmpty(strResourceLocation))
                    {
                        // Resolves an indirect string of the form @module,-id to the resource text
                        // in the current UI language.
                        uint uiRetValue = ChpqPlatformSDKFun.SHLoadIndirectString(strResourceLocation, strBuilder, (uint)intOutBufSize, (IntPtr)0x0);

                        // A zero return (S_OK) is the only success; any HRESULT failure yields an
                        // empty string.
                        if (uiRetValue == 0)
                        {   //success
                            retLocalizedText = strBuilder.ToString();
                        }
                        else
                        {   //failed, return empty string
                            retLocalizedText = string.Empty;
                        }
                    }
                    else
                    {
                        retLocalizedText = string.Empty;
                    }
                }
                else
                {
                    retLocalizedText = string.Empty;
                }

                //
                // cleanup
                //
                regkey.Close();
            }
            else
            {
                retLocalizedText = string.Empty;
            }

            return retLocalizedText;
        }
        #endregion

        #region constructor/destructors
        /// <summary>
        /// These constructors wrap existing XML and only register schemas; they do not purge or
        /// localize.
        /// </summary>
        public CPTSupportedKeyboards(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CPTSupportedKeyboards(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CPTSupportedKeyboards(Stream xmlStream) 
            : base(xmlStream)
        {
            AddSchema();
        }

        public CPTSupportedKeyboards(string xmlString) 
            : base(xmlString)
        {
            AddSchema();
        }

        public CPTSupportedKeyboards(TextReader xmlTextReader) 
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        #region methods
        public override void AddSchema(XmlDocument xsd)
        {
            // Public schema additions are refused so callers cannot change the fixed schema set;
            // the private AddSchema goes through base instead.
            throw new ChpqXmlException("Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }
        #endregion

        #region getter/setter properties
        /// <summary>
        /// Gets the concatenated EDI text in the format [keyboard_layout_name][keyboard_layout_text] being separated by tab delimiter
        /// </summary>
        public string EdiText
        {
            get
            {
                string retVal = string.Empty;

                if ((m_xDoc != null) && (m_xDoc.OuterXml != String.Empty))
                {
                    XmlNodeList hplpNodes = Document.SelectNodes(pt("PTSupportedKeyboards") + "/" +
                        pt("KeyboardLayout"), NSMgr);
                    if (hplpNodes != null)
                    {
                        XmlNode node = null;
                        XmlNode textNode = null;

                        foreach (XmlNode nd in hplpNodes)
                        {
                            node = nd.SelectSingleNode(pt(enSupportedKeyboardNodes.Name.ToString()), NSMgr);
                            if (node != null)
                            {
                                textNode = nd.SelectSingleNode(pt(enSupportedKeyboardNodes.Text.ToString()), NSMgr);
                                if (textNode != null)
                                {
                                    // Name and Text are joined with nothing between them; only
                                    // layouts that have both nodes are included.
                                    retVal = retVal + (node.InnerText + textNode.InnerText) + "\t";
                                }
                            }
                        }

                        // Remove trailing tab
                        if (retVal.Length > 0)
                        {
                            // For two layouts "A"+"a" and "B"+"b" this yields "Aa\tBb".
                            retVal = retVal.Substring(0, retVal.Length - 1);
                        }
                    }
                }

                return retVal;
            }
        }
        #endregion
    }
}
