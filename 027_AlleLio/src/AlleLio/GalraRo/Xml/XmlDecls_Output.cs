/*
 * Wraps the XML documents passed to and from host-service and plugin calls in classes derived from
 * CXmlBase. Each class is bound at construction to its own embedded schema plus the shared
 * HP_PT_DAT_Types schema. The constructors of each concrete class let the base load the supplied
 * document first, then run a private parameterless AddSchema that reaches base.AddSchema directly,
 * because most of these classes override the public AddSchema overloads to throw.
 * CHS_GetValidateTokenInput validates its document and lazily turns NewAuthData CDATA into
 * HS_GetValidateToken entries held as SecureString copies. CHS_GetValidateTokenOutput rebuilds its
 * document from a token list each time that list is assigned.
 */
namespace AlleLio.GalraRo.Xml
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Xml;

    // Disable the warning about not having XML comments (1591)
#pragma warning disable 1591

    //-------------------------------------------------------
    //  CHS_GetAuthStatusOutput() [o] xml
    //-------------------------------------------------------
    [ComVisible(false)]
    public class CHS_GetAuthStatusOutput : CXmlBase
    {
        #region Schema
        /// <summary>
        /// Parses each schema resource into its own XmlDocument and registers it through
        /// base.AddSchema, which bypasses this class's throwing overrides. The operation schema is
        /// added before the shared HP_PT_DAT_Types schema. A resource that is not well-formed makes
        /// LoadXml throw XmlException out of whichever constructor called this.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_GetAuthStatusOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                // A fresh XmlDocument is used for every resource, so each schema reaches the base
                // as a separate document instead of being merged into one.
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CHS_GetAuthStatusOutput()
            : base()
        {
            // Runs after the base constructor has taken in the document, so the schemas are
            // attached to content that was loaded without them; the other five constructors keep
            // the same order.
            AddSchema();
        }
        public CHS_GetAuthStatusOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_GetAuthStatusOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_GetAuthStatusOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_GetAuthStatusOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_GetAuthStatusOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // All five public AddSchema overloads throw, so the schema set of this class stays
            // fixed to the two resources registered by the private AddSchema. Code that needs
            // other schemas has to use CXmlBase itself.
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetAuthStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetAuthStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetAuthStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetAuthStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetAuthStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }

    //-------------------------------------------------------
    //  CHS_GetHostSettingsOutput() [o] xml
    //-------------------------------------------------------
    [ComVisible(false)]
    public class CHS_GetHostSettingsOutput : CXmlBase
    {
        #region Schema
        /// <summary>
        /// Registers the GetHostSettings output schema and then the shared types schema, using
        /// base.AddSchema so the throwing overrides below are not hit.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_GetHostSettingsOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CHS_GetHostSettingsOutput()
            : base()
        {
            // The schemas are added only after the base has loaded the supplied XML, here and in
            // every other constructor of this class.
            AddSchema();
        }
        public CHS_GetHostSettingsOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_GetHostSettingsOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_GetHostSettingsOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_GetHostSettingsOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_GetHostSettingsOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // Each overload rejects extra schemas with ChpqXmlException, leaving the two resources
            // above as the only schemas of this class.
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostSettingsOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostSettingsOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostSettingsOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostSettingsOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostSettingsOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }

    //-------------------------------------------------------
    //  CHS_GetHostStatusOutput() [o] xml
    //-------------------------------------------------------
    [ComVisible(false)]
    public class CHS_GetHostStatusOutput : CXmlBase
    {
        #region Schema
        /// <summary>
        /// Same two-step registration as the other output classes, first the GetHostStatus output
        /// schema and then the shared types schema.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_GetHostStatusOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CHS_GetHostStatusOutput()
            : base()
        {
            // The base constructor runs first, then the schemas are attached to the loaded
            // content.
            AddSchema();
        }
        public CHS_GetHostStatusOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_GetHostStatusOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_GetHostStatusOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_GetHostStatusOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_GetHostStatusOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // All five overloads throw, so nothing can widen or change this class's schema set
            // after construction.
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostStatusOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }

    //--------------------------------------------------------
    //  CHS_GetValidateTokenInput()[i]xml/[o]Tokens
    //--------------------------------------------------------
    [ComVisible(false)]
    public class HS_GetValidateToken : IDisposable
    {
        /// <summary>
        /// Set at the end of every Dispose(bool) call, so a second Dispose does not touch the token
        /// that was already released.
        /// </summary>
        protected bool m_bDisposed;
        /// <summary>
        /// Private read-only copy of the token value. It is null after disposal, so Token must not
        /// be read once the entry has been disposed.
        /// </summary>
        protected SecureString m_secToken;
        protected enTokenNameValue m_eTokenName = enTokenNameValue.Invalid;
        /// <summary>
        /// Stays at int.MaxValue for entries built from a Token element that had no ID child.
        /// </summary>
        protected int m_iId = int.MaxValue;           // initialize as index that does not exist
        /// <summary>
        /// Keeps enYesNoType.Invalid until a caller sets Valid. BuildDocument writes an entry still
        /// in that state as No.
        /// </summary>
        protected enYesNoType eValid = enYesNoType.Invalid;
        /// <summary>
        /// Creates a token entry holding a read-only copy of the token data
        /// </summary>
        public HS_GetValidateToken(SecureString secToken,
                                    enTokenNameValue eTokenName,
                                    int iId)
        {
            // Copying lets the caller keep ownership of the SecureString it passed in and dispose
            // it right away, as RetrieveTokens does. A null secToken throws NullReferenceException
            // here.
            m_secToken = secToken.Copy();
            // Read-only, so the stored value cannot be changed after construction; only Dispose
            // clears it.
            m_secToken.MakeReadOnly();
            m_eTokenName = eTokenName;
            m_iId = iId;
        }

        public SecureString Token
        {
            get
            {
                // Each read hands out a new read-only copy that the caller owns and should
                // dispose. Disposing that copy leaves the stored token intact.
                SecureString secInsecure = m_secToken.Copy();
                secInsecure.MakeReadOnly();
                return secInsecure;
            }
        }
        public enTokenNameValue TokenName
        {
            get
            {
                return m_eTokenName;
            }
        }
        /// <summary>
        /// Holds the number parsed from the token's ID element and is written back unchanged by
        /// BuildDocument.
        /// </summary>
        public int ID
        {
            get
            {
                return m_iId;
            }
        }

        public enYesNoType Valid
        {
            get
            {
                return eValid;
            }
            set
            {
                // Rejecting Invalid means that once Valid has been set it can only hold Yes or No.
                // Invalid therefore marks only the unset state.
                if (enYesNoType.Invalid == value)
                    throw new ChpqException("Cannot set to enYesNoType.Invalid");
                else
                    eValid = value;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases the stored SecureString and suppresses finalization. Every entry in a Tokens
        /// list owns such a copy, so the holder of the list disposes each entry when done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (bDisposing)
                {
                    if (null != m_secToken)
                    {
                        m_secToken.Dispose();
                        m_secToken = null;
                    }
                }
            }
            m_bDisposed = true;
        }

        ~HS_GetValidateToken()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// Shared base of the validate-token input and output classes. It supplies the XPath strings
    /// for the Tokens/Token structure and the token-name mapping. Unlike the other classes here,
    /// its AddSchema overloads forward to CXmlBase, so subclasses and callers can register schemas.
    /// </summary>
    [ComVisible(false)]
    public abstract class CHS_GetValidateToken : CXmlBase
    {
        #region  Constructors
        /// <summary>
        /// These constructors attach no schemas; each concrete subclass adds its own after the base
        /// has loaded the document.
        /// </summary>
        public CHS_GetValidateToken() : base() { }
        public CHS_GetValidateToken(XmlDocument xmlDoc) : base(xmlDoc) { }
        public CHS_GetValidateToken(XmlReader xmlReader) : base(xmlReader) { }
        public CHS_GetValidateToken(Stream xmlStream) : base(xmlStream) { }
        public CHS_GetValidateToken(string xmlString) : base(xmlString) { }
        public CHS_GetValidateToken(TextReader xmlTextReader) : base(xmlTextReader) { }
        #endregion

        #region AddSchema Overrides
        /// <summary>
        /// Plain forwarding keeps the overloads usable, and the subclasses' private AddSchema calls
        /// land here through base.AddSchema.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            base.AddSchema(xsd);
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            base.AddSchema(xsdReader);
        }
        public override void AddSchema(Stream xsdStream)
        {
            base.AddSchema(xsdStream);
        }
        public override void AddSchema(string xsdString)
        {
            base.AddSchema(xsdString);
        }
        public override void AddSchema(TextReader xsdReader)
        {
            base.AddSchema(xsdReader);
        }
        #endregion

        #region XPath  Properties
        /// <summary>
        /// Gives an absolute path made of the root element name, Tokens and Token. Each name is
        /// passed through pt and the parts are joined with slashes. For a root named
        /// HS_GetValidateTokenInput the parts are pt(HS_GetValidateTokenInput), pt(Tokens) and
        /// pt(Token).
        /// </summary>
        public string TokenXpath
        {
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.Tokens).ToString()) + "/" +
                            pt((enNodes.Token).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    // Reached when reading Document.DocumentElement.Name throws, for example when
                    // no root element exists. The descendant form then matches Tokens/Token at any
                    // depth instead of only under the root.
                    sValue = "//" + pt((enNodes.Tokens).ToString()) + "/" +
                            pt((enNodes.Token).ToString());
                }
                return sValue;
            }
        }

        /// <summary>
        /// NameXpath, NewAuthDataXpath and IdXpath are single steps with no root part. They only
        /// work when evaluated against a Token node, as RetrieveTokens does.
        /// </summary>
        public string NameXpath
        {
            get
            {
                string sValue = pt((enNodes.Name).ToString());
                return sValue;
            }
        }

        public string NewAuthDataXpath
        {

            get
            {
                string sValue = pt((enNodes.NewAuthData).ToString());
                return sValue;
            }
        }

        public string IdXpath
        {
            get
            {
                string sValue = pt((enNodes.ID).ToString());
                return sValue;
            }
        }
        #endregion


        #region Content Properties
        /// <summary>
        /// Lowers both sides with the invariant culture, so matching ignores letter case. A name
        /// that differs from TokenNameValue.Password only in case yields enTokenNameValue.Password.
        /// An unmatched name yields Invalid, and a null name throws NullReferenceException.
        /// </summary>
        protected enTokenNameValue TokenStringToTokenValue(string sTokenName)
        {   // I know this could have been done with dynamically getting the static properties
            //  but it is just as easy to use a flat table for the mapping
            enTokenNameValue eValue = enTokenNameValue.Invalid;
            sTokenName = sTokenName.ToLowerInvariant();
            if (sTokenName == TokenNameValue.Fingerprint.ToLowerInvariant())
            { eValue = enTokenNameValue.Fingerprint; }
            else if (sTokenName == TokenNameValue.JavaCard.ToLowerInvariant())
            { eValue = enTokenNameValue.JavaCard; }
            else if (sTokenName == TokenNameValue.Password.ToLowerInvariant())
            { eValue = enTokenNameValue.Password; }
            else
            { eValue = enTokenNameValue.Invalid; }
            return eValue;
        }
        #endregion
    }
    //----------------------------------------------------------------
    //  CHS_GetValidateTokenInput()
    //----------------------------------------------------------------
    [ComVisible(false)]
    public class CHS_GetValidateTokenInput : CHS_GetValidateToken
    {
        /// <summary>
        /// Null until Tokens is first read. RetrieveTokens then fills it once, and later reads
        /// return the same list without parsing again.
        /// </summary>
        protected List<HS_GetValidateToken> m_listTokens;

        //--------------------------------------------
        #region Properties
        /// <summary>
        /// List of Senseable tokens.  
        /// Access will trigger an extraction of the XML container.
        /// If the token list already exists it is returned 'as is'
        /// </summary>
        public List<HS_GetValidateToken> Tokens
        {
            get
            {
                // The null check makes extraction lazy: validation and parsing happen on the first
                // read, not in the constructor.
                if (null == m_listTokens)
                {
                    RetrieveTokens();
                }
                return m_listTokens;
            }
        }

        //-----------------------------------------
        private void RetrieveTokens()
        {
            // The list is assigned before validation. If validation fails and the exception below
            // is thrown, later reads of Tokens return this empty list without validating again.
            m_listTokens = new List<HS_GetValidateToken>();
            Validate();
            // ValidationSuccessful is read right after Validate to choose between extracting the
            // tokens and throwing.
            if (ValidationSuccessful)
            {
                enTokenNameValue eTokenName = enTokenNameValue.Invalid;
                XmlNode xnTokenName = null;
                XmlNode xnNewAuthData = null;
                XmlNode xnId = null;
                XmlCDataSection xcdNewAuthData = null;
                SecureString secNewAuthDataBase64 = null;
                SecureString secNewAuthData = null;
                int iId = int.MaxValue;
                // NSMgr resolves the prefixes in the XPath strings. A document without matching
                // Token elements yields an empty node list, so Tokens then returns an empty list.
                XmlNodeList xnlTokens = Document.SelectNodes(TokenXpath, NSMgr);
                HS_GetValidateToken GetValidateToken = null;
                if (null != xnlTokens)
                {
                    foreach (XmlNode xnToken in xnlTokens)
                    {
                        // Reset for every Token, so a missing Name or ID child gives Invalid or
                        // int.MaxValue instead of the previous token's values.
                        eTokenName = enTokenNameValue.Invalid;
                        iId = int.MaxValue;
                        xnTokenName = xnToken.SelectSingleNode(NameXpath, NSMgr);
                        if (null != xnTokenName)
                        {
                            eTokenName = TokenStringToTokenValue(xnTokenName.InnerText);
                        }
                        xnId = xnToken.SelectSingleNode(IdXpath, NSMgr);
                        if (null != xnId)
                        {
                            // int.Parse throws FormatException for non-numeric text. That ends the
                            // extraction with the tokens added so far left in the list.
                            iId = int.Parse(xnId.InnerText);
                        }
                        // Could be plain Password token that we do not want to add to the list
                        xnNewAuthData = xnToken.SelectSingleNode(NewAuthDataXpath, NSMgr);
                        // Only tokens that have a NewAuthData child with a first child reach the
                        // list. For example, a token with Name and ID but no NewAuthData is left
                        // out, even though its name was mapped.
                        if (null != xnNewAuthData)
                        {
                            // The cast assumes the first child is a CDATA section; a plain text
                            // node in that position throws InvalidCastException.
                            xcdNewAuthData = (XmlCDataSection)xnNewAuthData.FirstChild;
                            if (null != xcdNewAuthData)
                            {
                                // The CDATA text goes through CPTConvert in two steps: first into
                                // secNewAuthDataBase64, then from that into secNewAuthData, which
                                // becomes the token value.
                                CPTConvert.StringToSecureString(xcdNewAuthData.InnerText, ref secNewAuthDataBase64);
                                CPTConvert.DecodeBase64AndStoreSecureString(ref secNewAuthData, secNewAuthDataBase64);
                                GetValidateToken = new HS_GetValidateToken(secNewAuthData,
                                                                            eTokenName,
                                                                            iId);
                                // The list holds the only reference to the new entry, so the
                                // entry's SecureString lives until the holder disposes it.
                                m_listTokens.Add(GetValidateToken);     // store the structure in the list
                                // Both temporaries can be disposed here because the
                                // HS_GetValidateToken constructor has already made its own
                                // read-only copy.
                                secNewAuthData.Dispose();
                                secNewAuthData = null;
                                secNewAuthDataBase64.Dispose();
                                secNewAuthDataBase64 = null;
                            }
                        }
                    }
                    // All XML objects disposed by garbage collection
                }
            }
            else
            {
                // Surfaces from the first read of Tokens whenever the document fails validation
                // against the constructor's schemas.
                throw new ChpqXmlException("Could not validate XML file!!");
            }
        }

        //-----------------------------------------------
        #region AddSchema()
        private void AddSchema()
        {
            // Registers the GetValidateToken input schema and then the shared types schema. This
            // goes through the forwarding overloads of CHS_GetValidateToken.
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_GetValidateTokenInput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion
        #endregion


        //-----------------------------------------
        #region  Constructors
        public CHS_GetValidateTokenInput()
            : base()
        {
            // The base loads the document first and the schemas are attached afterwards;
            // validation itself waits until Tokens is first read.
            AddSchema();
        }
        public CHS_GetValidateTokenInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion
    }

    //-----------------------------------------
    //  CHS_GetValidateTokenOutput()
    //-----------------------------------------
    [ComVisible(false)]
    public class CHS_GetValidateTokenOutput : CHS_GetValidateToken
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy. Changing the list afterwards does not update
        /// the document until Tokens is assigned again or BuildDocument is called.
        /// </summary>
        protected List<HS_GetValidateToken> m_listTokens;

        //-----------------------------------------------
        #region  Properties
        public List<HS_GetValidateToken> Tokens
        {
            get
            {
                return m_listTokens;
            }
            set
            {
                // Every assignment rebuilds the document from the new list, so the XML always
                // mirrors the most recently assigned list.
                m_listTokens = value;
                BuildDocument();
            }
        }
        /// <summary>
        /// Creates an XML declaration, an HS_GetValidateTokenOutput root in a fixed namespace and a
        /// single Tokens element. It then adds one Token element per entry, each holding ID and
        /// Valid children. An entry with ID 3 and Valid Yes becomes a Token with ID 3 and Valid
        /// Yes.
        /// </summary>
        public void BuildDocument()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlRootElement = null;
            XmlElement xmlTokensElement = null;
            XmlElement xmlTokenElement = null;
            XmlElement xmlValidElement = null;
            XmlElement xmlIDElement = null;
            XmlDeclaration xmldecl = null;
            xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            if (null != xmldecl)
            {
                xmlDocument.AppendChild(xmldecl);
                xmlRootElement = xmlDocument.CreateElement((enNodes.HS_GetValidateTokenOutput).ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                if (null != xmlRootElement)
                {
                    xmlDocument.AppendChild(xmlRootElement);

                    xmlTokensElement = xmlDocument.CreateElement((enNodes.Tokens).ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                    if (null != xmlTokensElement)
                    {
                        xmlRootElement.AppendChild(xmlTokensElement);
                        // A null or empty list still produces the root with an empty Tokens
                        // element.
                        if ((null != m_listTokens) && (0 < m_listTokens.Count))
                        {
                            foreach (HS_GetValidateToken Token in m_listTokens)
                            {

                                xmlTokenElement = xmlDocument.CreateElement((enNodes.Token).ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                if (null != xmlTokenElement)
                                {
                                    xmlTokensElement.AppendChild(xmlTokenElement);
                                    xmlIDElement = xmlDocument.CreateElement((enNodes.ID).ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                    if (null != xmlIDElement)
                                    {
                                        // An entry built from a Token that had no ID child still
                                        // carries int.MaxValue, so it is written as 2147483647.
                                        xmlIDElement.InnerText = Token.ID.ToString();
                                        xmlTokenElement.AppendChild(xmlIDElement);
                                    }
                                    xmlValidElement = xmlDocument.CreateElement((enNodes.Valid).ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                    if (null != xmlValidElement)
                                    {
                                        // Only Yes and No are written as they stand. An entry
                                        // whose Valid was never set is still Invalid and is
                                        // written as No, so the output never contains Invalid.
                                        switch (Token.Valid)
                                        {
                                            case enYesNoType.Yes:
                                            case enYesNoType.No:
                                                xmlValidElement.InnerText = Token.Valid.ToString();
                                                break;
                                            default:
                                                xmlValidElement.InnerText = enYesNoType.No.ToString();
                                                break;

                                        }
                                        xmlTokenElement.AppendChild(xmlValidElement);
                                    }
                                }   // End of xmlTokenElement non-null
                            } // End of looping throught the List of Tokens
                        }
                    }
                }
            }
            // We only update the document with XmlDocument has been created
            if (xmlDocument.OuterXml != string.Empty)
            {
                // The declaration is appended first, so OuterXml is already non-empty and the
                // built document is always handed to SetXmlDocument.
                SetXmlDocument(xmlDocument);
            }
        }
        #endregion

        #region AddSchema()
        /// <summary>
        /// Registers the GetValidateToken output schema and then the shared types schema through
        /// the forwarding overloads of the abstract base.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_GetValidateTokenOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------
        #region Constructors
        public CHS_GetValidateTokenOutput()
            : base()
        {
            // The schemas are attached after the base has loaded any supplied XML. Assigning
            // Tokens later replaces that content with a built document.
            AddSchema();
        }
        public CHS_GetValidateTokenOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_GetValidateTokenOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion
    }

    //---------------------------------------
    //  CHS_SendDesktopNotificationInput()
    //---------------------------------------
    [ComVisible(false)]
    public class CHS_SendDesktopNotificationInput : CXmlBase
    {
        #region AddSchema()
        /// <summary>
        /// Registers the SendDesktopNotification input schema and then the shared types schema
        /// through base.AddSchema, avoiding the throwing overrides below.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_SendDesktopNotificationInput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CHS_SendDesktopNotificationInput()
            : base()
        {
            // The base constructor runs first; the schemas are attached to whatever notification
            // XML it loaded.
            AddSchema();
        }
        public CHS_SendDesktopNotificationInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_SendDesktopNotificationInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_SendDesktopNotificationInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_SendDesktopNotificationInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_SendDesktopNotificationInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // All five overloads throw, so the two schemas added in the constructors remain this
            // class's only ones.
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SendDesktopNotificationInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SendDesktopNotificationInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SendDesktopNotificationInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SendDesktopNotificationInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SendDesktopNotificationInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion

        //---------------------------------------
        #region Document Traversal
        public string CLSIDXpath
        {
            // Follows the same pattern as the ActionXpath, ModuleNameXpath, MessageXpath and
            // SeverityXpath properties. It joins the root element name and the field name, each
            // passed through pt, with a slash. If reading the root name throws, it falls back to a
            // descendant path starting with //.
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.CLSID).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    sValue = "//" + pt((enNodes.CLSID).ToString());
                }
                return sValue;
            }
        }

        public string ActionXpath
        {
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.Action).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    sValue = "//" + pt((enNodes.Action).ToString());
                }
                return sValue;
            }
        }

        /// <summary>
        /// Event Producer name
        /// </summary>
        public string ModuleNameXpath
        {
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.ModuleName).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    sValue = "//" + pt((enNodes.ModuleName).ToString());
                }
                return sValue;
            }
        }
        /// <summary>
        /// Event Message
        /// </summary>
        public string MessageXpath
        {
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.Message).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    sValue = "//" + pt((enNodes.Message).ToString());
                }
                return sValue;
            }
        }
        /// <summary>
        /// Event Severity
        /// </summary>
        public string SeverityXpath
        {
            get
            {
                string sValue = string.Empty;
                try
                {
                    sValue = pt(Document.DocumentElement.Name) + "/" +
                            pt((enNodes.Severity).ToString());
                }
                catch //  we know this could be dangerous but it is better than no fallback
                {
                    sValue = "//" + pt((enNodes.Severity).ToString());
                }
                return sValue;
            }
        }

        /// <summary>
        /// Returns the node at sPath. When nothing matches, it creates an element named by the
        /// second slash-separated segment of the path and appends it directly under the root, so a
        /// caller can fill in a field the input lacked. The new element is returned empty.
        /// </summary>
        public XmlNode GetNode(string sPath)
        {
            XmlNode xnNode = null;
            try
            {
                xnNode = Document.SelectSingleNode(sPath, NameSpaceMgr);
                if (null == xnNode)
                {
                    // Trace: "Root/pt:Message" becomes "Root/Message", splits into Root and
                    // Message, and Message is created. "Root/A/B" creates A under the root,
                    // because only the second segment is used.
                    string sPathCreate = sPath.Replace("pt:", string.Empty);
                    string[] saPath = sPathCreate.Split(new string[] { "/" }, StringSplitOptions.None);
                    // A path with no slash splits into a single part and is rejected here.
                    if ((null == saPath) || (2 > saPath.Length))
                    {
                        throw new ChpqXmlException("Could not parse simple XPATH of form /root/child.");
                    }
                    string sNodeName = saPath[1];
                    // A descendant path such as "//pt:Message" becomes "//Message" and splits into
                    // "", "" and "Message". saPath[1] is then empty, so this exception is thrown
                    // and no element is created.
                    if (string.Empty == sNodeName)
                    {
                        throw new ChpqXmlException("Could not retrieve node name from the input XPATH expression");
                    }
                    else
                    {
                        // The new element takes NameSpaceMgr's default namespace. If the document
                        // has no root element, the resulting exception is wrapped in
                        // ChpqXmlException by the handler below.
                        xnNode = Document.CreateElement(sNodeName, NameSpaceMgr.DefaultNamespace);
                        if (null != xnNode)
                        {
                            Document.DocumentElement.AppendChild(xnNode);
                        }
                    }
                }
            }
            catch (ChpqXmlException)
            {
                // ChpqXmlException passes through unchanged so it is not wrapped a second time;
                // every other exception is wrapped once.
                throw;
            }
            catch (Exception exc)
            {
                throw new ChpqXmlException(exc);
            }
            return xnNode;
        }
        #endregion
    }
    //-----------------------------------------
    //  CHS_SetHostSettingsInput()
    //-----------------------------------------
    [ComVisible(false)]
    public class CHS_SetHostSettingsInput : CXmlBase
    {
        #region AddSchema()
        /// <summary>
        /// Registers the SetHostSettings input schema and then the shared types schema, calling
        /// base.AddSchema so the throwing overrides are skipped.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.HS_SetHostSettingsInput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CHS_SetHostSettingsInput()
            : base()
        {
            // Schemas are added after the base constructor has loaded the settings XML, the same
            // order as in every constructor here.
            AddSchema();
        }
        public CHS_SetHostSettingsInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CHS_SetHostSettingsInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CHS_SetHostSettingsInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CHS_SetHostSettingsInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CHS_SetHostSettingsInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // Each overload throws ChpqXmlException, fixing the schema set to the two resources
            // registered in the constructors.
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SetHostSettingsInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SetHostSettingsInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SetHostSettingsInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SetHostSettingsInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_SetHostSettingsInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }

    //-------------------------------------------------------
    //  CPTPlugin_GetExOutput()
    //-------------------------------------------------------
    [ComVisible(false)]
    public class CPTPlugin_GetExOutput : CXmlBase
    {
        #region Schema
        /// <summary>
        /// Registers the PTPlugin_GetExOutput schema and then the shared types schema through
        /// base.AddSchema.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.PTPlugin_GetExOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CPTPlugin_GetExOutput()
            : base()
        {
            // The base constructor loads the plugin output first; the schemas are attached
            // afterwards.
            AddSchema();
        }
        public CPTPlugin_GetExOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CPTPlugin_GetExOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CPTPlugin_GetExOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CPTPlugin_GetExOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CPTPlugin_GetExOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // All five overloads throw, so callers cannot add schemas to this output class.
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetExOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetExOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetExOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetExOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetExOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }

    //-------------------------------------------------------
    //  CPTPlugin_GetEx_MasterOutput()
    //-------------------------------------------------------
    [ComVisible(false)]
    public class CPTPlugin_GetEx_MasterOutput : CXmlBase
    {
        #region Schema
        /// <summary>
        /// Registers the PTPlugin_GetEx_MasterOutput schema and then the shared types schema
        /// through base.AddSchema.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;
            string[] saResources = {    Properties.Resources.PTPlugin_GetEx_MasterOutput,
                                        Properties.Resources.HP_PT_DAT_Types
                                   };
            foreach (string strResource in saResources)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResource);
                base.AddSchema(xmlDoc);
            }
        }
        #endregion

        //-----------------------------------------------
        #region Constructors
        public CPTPlugin_GetEx_MasterOutput()
            : base()
        {
            // As in every class here, the base loads the document before this constructor attaches
            // the two schemas.
            AddSchema();
        }
        public CPTPlugin_GetEx_MasterOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }
        public CPTPlugin_GetEx_MasterOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }
        public CPTPlugin_GetEx_MasterOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }
        public CPTPlugin_GetEx_MasterOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }
        public CPTPlugin_GetEx_MasterOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        //-----------------------------------------------
        #region AddSchema Overrides
        public override void AddSchema(XmlDocument xsd)
        {
            // Each overload throws ChpqXmlException, so the schema set of this class is fixed once
            // the object has been constructed.
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetEx_MasterOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetEx_MasterOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetEx_MasterOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetEx_MasterOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CPTPlugin_GetEx_MasterOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }
    #pragma warning restore 1591
}
