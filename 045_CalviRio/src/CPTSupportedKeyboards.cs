#region

using System;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections.Specialized;
using CalviRio;

#endregion

namespace CalviRio
{
    /// <summary>
    ///     The class provides the routines for PTPluginTemplate to get a list of supported keyboards
    ///     and save the information in an Xml format.<br></br>
    ///     Sample Xml content of the supported keyboards list<br></br>
    ///     <PTSupportedKeyboards>
    ///         <KeyboardLayout>
    ///             <Name>00000409</Name>
    ///             <Text>English (US)</Text>
    ///         </KeyboardLayout>
    ///     </PTSupportedKeyboards>
    /// </summary>
    [ComVisible(false)]
    public class CPTSupportedKeyboards : CXmlBase
    {
        private CPTPolicy cPTPolicy;
        private bool bIsSavingXMLAllowed = false;

        /// <summary>
        /// 	Add the definitions for paths for Xml schema validation
        /// </summary>
        /// <remarks>
        ///     The routine firstly Creates an XmlDocument from the input string, and 
        ///     then add it to contential Xml Schema Document
        /// </remarks>
        private void AddSchema()
        {
            XmlDocument xDoc = null;

            // Both schemas are bundled resources. A resource that is not well-formed XML makes
            // LoadXml throw, which fails every constructor of this class.
            String[] schemaList = new String[] { Properties.Resources.PTSupportedKeyboards, Properties.Resources.HP_PT_DAT_Types};
            foreach (String strSchema in schemaList)
            {
                xDoc = new XmlDocument();
                xDoc.LoadXml(strSchema);
                // This calls the base overload directly because this class overrides every public
                // AddSchema overload to throw.
                base.AddSchema(xDoc);
            }
        }

        private String m_logggingLocation = String.Empty;

        /// <summary>
        ///     Creates a new instance of CPTSupportedKeyboards class from the embedded
        ///     supported keyboards data, removing unsupported layouts and localizing
        ///     the layout names
        /// </summary>
        public CPTSupportedKeyboards()
        {
            cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
            bIsSavingXMLAllowed = cPTPolicy.BIsSavingXMLEnabled;

            if (bIsSavingXMLAllowed == true)
            {
                // The logging folder is resolved only when saving is permitted. Later code that
                // saves must keep checking bIsSavingXMLAllowed, because m_logggingLocation stays
                // empty otherwise.
                CPTLog.SetLoggingLocation(ref m_logggingLocation);
            }

            // Schemas are added before any document is set, so validation applied by the base
            // class can use them when the bundled data is loaded.
            AddSchema();
            string strFileName = string.Empty;
            XmlDocument xDoc = new XmlDocument();

            xDoc.LoadXml(Properties.Resources.PTSupportedKeyboardsData);
            strFileName = "PTSupportedKeyboardsBIOSNotCalled.xml";
            SetXmlDocument(xDoc);

            // Purging must run before localizing so that no registry lookups are spent on layouts
            // that will be dropped. Each step reads the document through SetXmlDocument, so the
            // result has to be set back after every step before the next one runs.
            xDoc = PurgeUnsupportedNodes();
            SetXmlDocument(xDoc);

            //Localize the text node contents
            xDoc = LocalizeTextNodes();
            // Localization overwrites Text only when a registry name was found, so the bundled
            // English text stays as the fallback for layouts not installed on this machine.
            SetXmlDocument(xDoc);

            // Save is a no-op unless policy allowed saving. Because the logging location is set
            // only in that case, the path is never built from an empty location when saving is
            // off.
            Save(Document, strFileName);
        }

        /// <summary>
        /// Find the Text node corresponding to the Name node and localizes it
        /// </summary>
        /// <returns>Localized Xml Document</returns>
        private XmlDocument LocalizeTextNodes()
        {
            // An empty or missing document is returned unchanged and no nodes are touched.
            if (m_xDoc != null && m_xDoc.OuterXml != string.Empty)
            {
                XmlNodeList xList = Document.SelectNodes(pt(enSupportedKeyboardNodes.PTSupportedKeyboards.ToString()) + "/" +
                                                         pt(enSupportedKeyboardNodes.KeyboardLayout.ToString()), NSMgr);
                if (xList != null)
                {
                    XmlNode xNameNode = null;
                    XmlNode xTextNode = null;
                    string sLocalizedName = string.Empty;
                    foreach (XmlNode xNode in xList)
                    {
                        xNameNode = xNode.SelectSingleNode(pt(enSupportedKeyboardNodes.Name.ToString()), NSMgr);
                        if (xNameNode != null)
                        {
                            sLocalizedName = GetLocalizedKeyboardText(xNameNode.InnerText);
                            xTextNode = xNode.SelectSingleNode(pt(enSupportedKeyboardNodes.Text.ToString()), NSMgr);
                            if (xTextNode != null && !string.IsNullOrEmpty(sLocalizedName))
                            {
                                xTextNode.InnerText = sLocalizedName;
                            }
                        }
                    }
                }
            }

            return m_xDoc;
        }

        /// <summary>
        /// Removes the unsupported keyboards similar to what bioscrypt would have reported
        /// </summary>
        /// <returns></returns>
        private XmlDocument PurgeUnsupportedNodes()
        {
            if (m_xDoc != null && m_xDoc.OuterXml != string.Empty)
            {
                XmlNodeList xList = Document.SelectNodes(pt(enSupportedKeyboardNodes.PTSupportedKeyboards.ToString()) + "/" +
                                                         pt(enSupportedKeyboardNodes.KeyboardLayout.ToString()), NSMgr);
                if (xList != null)
                {
                    XmlNode xNameNode = null;
                    XmlNode[] xNodes = new XmlNode[xList.Count];
                    for (int i = 0; i < xNodes.Length; i++) xNodes[i] = xList[i];
                    foreach (XmlNode xNode in xNodes)
                    {
                        xNameNode = xNode.SelectSingleNode(pt("Supported"), NSMgr);
                        // The match is case-insensitive against the name of enYesNoType.No, so
                        // "NO" and "no" both purge the layout. A missing Supported node, or any
                        // other value, keeps it.
                        if (xNameNode != null && xNameNode.InnerText != null && xNameNode.InnerText.ToLowerInvariant() == enYesNoType.No.ToString().ToLowerInvariant())
                        {
                            // The loop enumerates a copy of the matched nodes, so removing a
                            // layout does not skip the sibling after it.
                            xNode.ParentNode.RemoveChild(xNode);
                        }
                    }
                }
            }

            return m_xDoc;
        }

        /// <summary>
        /// Saves the Xml document to the specified filename
        /// </summary>
        /// <param name="xDocIn">Xml Document to be saved</param>
        /// <param name="sFilename">File name</param>
        private void Save(XmlDocument xDocIn, String sFilename)
        {
            if (bIsSavingXMLAllowed == true)
            {
                if (sFilename != null && sFilename != string.Empty)
                {
                    try
                    {
                        // The file name is joined to the logging folder with a backslash.
                        String filePath = m_logggingLocation + "\\" + sFilename;
                        xDocIn.Save(filePath);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        ///     This routine shapes the Xml Document from what's provided by
        ///     keyboard layout enumerator. Along with important points, also adds
        ///     information by localizing the Text Node Values based on keyboard layout
        /// </summary>
        /// <param name="sColKeyboards">Collection of keyboards from low level rotuine</param>
        /// <exception cref="ChpqXmlException">
        ///     Thrown when individual nodes cannot be created, with a description
        ///     of what's being created.
        ///     </exception>
        /// <returns>Partially localized Xml Document</returns>
        private XmlDocument ConstructPTSupportedKeyboardsData(StringCollection sColKeyboards)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDoc_Dec;
            XmlElement xDoc_Root;
            XmlElement xDoc_Element;
            XmlElement xDoc_Child;
            XmlElement xDoc_Grandchild;

            try
            {
                xDoc_Dec = xDoc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
                if (xDoc_Dec != null) xDoc.AppendChild(xDoc_Dec);

                xDoc_Root = xDoc.CreateElement(enSupportedKeyboardNodes.PTSupportedKeyboards.ToString(),
                                               "schemas-hp-com.ProtectTools.PluginTemplate");
                if (xDoc_Root != null) xDoc.AppendChild(xDoc_Root);
            }
            catch
            {
                throw;
            }

            xDoc_Element = null;
            xDoc_Child = null;
            xDoc_Grandchild = null;
            foreach (String sKeyboard in sColKeyboards)
            {
                xDoc_Element = xDoc.CreateElement(enSupportedKeyboardNodes.KeyboardLayout.ToString(),
                                                  "schemas-hp-com.ProtectTools.PluginTemplate");
                if (xDoc_Element != null)
                {
                    xDoc_Child = xDoc.CreateElement(enSupportedKeyboardNodes.Name.ToString(),
                                                     "schemas-hp-com.ProtectTools.PluginTemplate");
                    if (xDoc_Child != null)
                    {
                        // The name is stored upper-cased so that lookups and comparisons see one
                        // spelling for hexadecimal ids. The registry lookup below still uses the
                        // original casing of the string.
                        xDoc_Child.InnerText = sKeyboard.ToUpperInvariant();
                        xDoc_Element.AppendChild(xDoc_Child);
                    }
                    else
                    {
                        throw new ChpqXmlException(
                            "Failed to construct a Name node in building keyboard layout information from input string collection.");
                    }

                    xDoc_Grandchild = xDoc.CreateElement(enSupportedKeyboardNodes.Text.ToString(),
                                             "schemas-hp-com.ProtectTools.PluginTemplate");
                    if (xDoc_Grandchild != null)
                    {
                        // The text may be an empty string when the layout has no readable display
                        // name, because here there is no bundled fallback text.
                        xDoc_Grandchild.InnerText = GetLocalizedKeyboardText(sKeyboard);
                        xDoc_Element.AppendChild(xDoc_Grandchild);
                    }
                    else
                    {
                        throw new ChpqXmlException(
                            "Failed to construct a Name node in building keyboard layout information from input string collection.");
                    }

                    // This relies on the root element having been appended above. Without it,
                    // DocumentElement would be null.
                    xDoc.DocumentElement.AppendChild(xDoc_Element);
                }
                else
                {
                    throw new ChpqXmlException(
                        "Failed to construct a KeyboardLayout node in building keyboard layout information from input string collection.");
                }
            }

            return xDoc;
        }

        /// <summary>
        ///     Looks for Layout Display Name value in the registry
        ///     for the given keyboard layout id and returns the value.<br/><br/>
        ///     Registry key looked for
        ///     HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Keyboard Layouts\<I>$kbdlayout$</I>\Layout Display Name
        /// </summary>
        /// <param name="sKeyboardLayout">Keyboard Layout in string representation</param>
        /// <remarks>
        ///     If the keyboard layout value is not read (or provided) or if there is an error,
        ///     it's indicated by returning an empty string.
        /// </remarks>
        /// <returns>Localized keyboard name</returns>
        private string GetLocalizedKeyboardText(string sKeyboardLayout)
        {
            string keyboardName = string.Empty;
            StringBuilder stringBuilder = new StringBuilder(255);
            string outPut = null;
            object oDisplayValue = null;
            // The layout id is appended to the key path unchanged, so it must be the bare
            // hexadecimal id such as 00000409. Any extra path characters would open a different
            // subkey.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Keyboard Layouts\\" + sKeyboardLayout);

            if (regKey != null)
            {
                //HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Keyboard Layouts\%kbdlayout%\Layout Display Name
                oDisplayValue = regKey.GetValue("Layout Display Name");
                if (oDisplayValue != null)
                {
                    outPut = oDisplayValue.ToString();
                    if (!string.IsNullOrEmpty(outPut))
                    {
                        // The registry value is usually an indirect resource reference, and
                        // SHLoadIndirectString resolves it into the user's language. Output is
                        // capped at the builder's capacity of 255 characters.
                        uint errCode = ChpqPlatformSDKFun.SHLoadIndirectString(outPut
                        , stringBuilder, (uint)stringBuilder.Capacity, IntPtr.Zero);
                        // Any nonzero result is treated as failure and yields an empty string.
                        // Callers treat an empty string as "keep the existing text".
                        if (errCode == 0/*Success*/)
                        {
                            keyboardName = stringBuilder.ToString();
                        }
                        else keyboardName = string.Empty;
                    }
                    else keyboardName = string.Empty;
                }
                else keyboardName = string.Empty;

                // The key is closed only on this path. An exception thrown before this point
                // leaves it for the finalizer to release.
                regKey.Close();
            }
            else keyboardName = string.Empty;

            return keyboardName;
        }

        /// <summary>
        /// 	Initializes a new instance of the CPTSupportedKeyboards class.
        /// </summary>
        /// <param name="xmlDoc">XmlDocument Object to create class instance of</param>
        /// <remarks> The class will attempt to find any applicable Xsd schemas in the same
        /// directory as this assembly for the XmlDocument.
        /// </remarks>
        public CPTSupportedKeyboards(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        /// <summary>
        ///		Initializes a new instance of the CPTSupportedKeyboards class
        /// </summary>
        /// <param name="xmlReader">XmlReader Object to create class instance of</param>
        /// <remarks> The class will attempt to find any applicable Xsd schemas in the same
        /// directory as this assembly for the XmlReader.
        /// </remarks>
        public CPTSupportedKeyboards(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        /// <summary>
        /// 	Initializes a new instance of the CPTSupportedKeyboards class
        /// </summary>
        /// <param name="xmlStream">Stream Object to create class instance of</param>
        /// <remarks> The class will attempt to find any applicable Xsd schemas in the same
        /// directory as this assembly for the Stream.
        /// </remarks>
        public CPTSupportedKeyboards(System.IO.Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        /// <summary>
        /// 	Initializes a new instance of the CPTSupportedKeyboards class
        /// </summary>
        /// <param name="xmlString">String Object to create class instance of</param>
        /// <remarks> The class will attempt to find any applicable Xsd schemas in the same
        /// directory as this assembly for the XML String.
        /// </remarks>
        public CPTSupportedKeyboards(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        /// <summary>
        /// 	Initializes a new instance of the CPTSupportedKeyboards class
        /// </summary>
        /// <param name="xmlTextReader">XmlTextReader Object to create class instance of</param>
        /// <remarks> The class will attempt to find any applicable Xsd schemas in the same
        /// directory as this assembly for the TextReader.
        /// </remarks>
        public CPTSupportedKeyboards(System.IO.TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }

        #region Methods & Events

        /// <summary>
        ///     This method is no longer used inside CPTSupportedKeyboards() derived from XmlBase()
        /// </summary>
        /// <param name="xsd">N/A</param>
        /// <exception cref="ChpqXmlException">
        ///     This routine has characteristics of being like a XmlBase class constructor
        ///     except it cannot be instantiated on CPTSupportedKeyboards<br/>
        ///     You can try ChpqXmlException.Message to see an error message for truncated responses
        ///     from CalviRio or plugin.
        /// </exception>
        public override void AddSchema(XmlDocument xsd)
        {
            // Callers cannot add schemas to this class from outside. Only the private AddSchema
            // fixes the schema set, through the base method.
            throw new ChpqXmlException(
                "Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        /// <summary>
        /// 	Appends a given Schema object to the SchemaCollection member
        /// </summary>
        /// <param name="xsdReader">XmlReader to find an XML Schema within</param>
        /// <exception cref="ChpqXmlException">
        ///     This routine has characteristics of being like a XmlBase class constructor
        ///     except it cannot be instantiated on CPTSupportedKeyboards<br/>
        ///     You can try ChpqXmlException.Message to see an error message for truncated responses
        ///     from CalviRio or plugin.
        /// </exception>
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException(
                "Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        /// <summary>
        /// 	Appends a given Schema object to the SchemaCollection member
        /// </summary>
        /// <param name="xsdStream">a Stream containing an applicable XML Schema</param>
        /// <exception cref="ChpqXmlException">
        ///     This routine has characteristics of being like a XmlBase class constructor
        ///     except it cannot be instantiated on CPTSupportedKeyboards<br/>
        ///     You can try ChpqXmlException.Message to see an error message for truncated responses
        ///     from CalviRio or plugin.
        /// </exception>
        public override void AddSchema(System.IO.Stream xsdStream)
        {
            throw new ChpqXmlException(
                "Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        /// <summary>
        /// 	Appends a given Schema object to the SchemaCollection member
        /// </summary>
        /// <param name="xsdString">an XML Schema</param>
        /// <exception cref="ChpqXmlException">
        ///     This routine has characteristics of being like a XmlBase class constructor
        ///     except it cannot be instantiated on CPTSupportedKeyboards<br/>
        ///     You can try ChpqXmlException.Message to see an error message for truncated responses
        ///     from CalviRio or plugin.
        /// </exception>
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException(
                "Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        /// <summary>
        /// 	Appends a given Schema object to the SchemaCollection member
        /// </summary>
        /// <param name="xsdReader">TextReader to find an XML Schema within</param>
        /// <exception cref="ChpqXmlException">
        ///     This routine has characteristics of being like a XmlBase class constructor
        ///     except it cannot be instantiated on CPTSupportedKeyboards<br/>
        ///     You can try ChpqXmlException.Message to see an error message for truncated responses
        ///     from CalviRio or plugin.
        /// </exception>
        public override void AddSchema(System.IO.TextReader xsdReader)
        {
            throw new ChpqXmlException(
                "Invalid to AddSchema() to CPTSupportedKeyboards() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        #endregion

        /// <summary>
        /// Gets the tab separated list of keyboard layout names
        /// </summary>
        public string EdiText
        {
            get
            {
                string csvKeyboardLayouts = string.Empty;
                if (m_xDoc != null && m_xDoc.OuterXml != string.Empty)
                {
                    XmlNodeList xList = Document.SelectNodes(pt(enSupportedKeyboardNodes.PTSupportedKeyboards.ToString()) + "/" +
                                                             pt(enSupportedKeyboardNodes.KeyboardLayout.ToString()), NSMgr);                    
                    if (xList != null)
                    {
                        XmlNode xNameNode = null;
                        XmlNode xTextNode = null;
                        foreach (XmlNode xNode in xList)
                        {
                            xNameNode = xNode.SelectSingleNode(pt(enSupportedKeyboardNodes.Name.ToString()), NSMgr);
                            if (xNameNode != null)
                            {
                                xTextNode = xNode.SelectSingleNode(pt(enSupportedKeyboardNodes.Text.ToString()), NSMgr);
                                if (xTextNode != null)
                                {
                                    // Each entry is the Name text followed directly by the Text
                                    // text, with no separator between them, then a tab character.
                                    // Tabs come only after whole entries, so a consumer must split
                                    // on tabs and cannot recover the boundary between name and
                                    // text from this string alone. Entries missing either node are
                                    // skipped entirely.
                                    csvKeyboardLayouts = csvKeyboardLayouts + xNameNode.InnerText + xTextNode.InnerText + ((char)9).ToString();/*strTab*/
                                }
                            }
                        }
                        //Drop the last one
                        if (csvKeyboardLayouts.Length > 0)
                        {
                            // Only the trailing tab is dropped, so two layouts give
                            // "name1text1<TAB>name2text2". An empty list stays an empty string,
                            // because the length check prevents Substring on a zero-length value.
                            csvKeyboardLayouts = csvKeyboardLayouts.Substring(0, (csvKeyboardLayouts.Length - 1));
                        }
                    }
                }

                return csvKeyboardLayouts;
            }
        }
    }
}
