/*
 * Wraps the input document for setting users, whose list holds entries with an ID, a name and a
 * group. Construction passes the source to CXmlBaseForBIOSDomain and then registers the user-input
 * schema and the shared types schema through the private AddSchema. Every public AddSchema
 * override throws, keeping the schema set fixed once the constructor returns.
 */
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Schema FORMAT is:
    /// <TCM_SetUserInput>
    ///  <UserAccountList>
    ///    <User>
    ///      <UserID></UserID>
    ///      <UserName></UserName>
    ///      <GroupName></GroupName>
    ///    </User>
    ///    <User>...</User>
    ///  </UserAccountList>
    /// </TCM_SetUserInput>
    /// </summary>
    [ComVisible(false)]
    public class CTCM_SetUserInput : CXmlBaseForBIOSDomain
    {   
        #region Local Data

        #endregion

        #region private Methods
        /// <summary>
        /// Called once per constructor, after the base class holds the document; each call builds
        /// two schema documents from embedded strings, user-input schema first.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument docSchema = null;

            string[] xsds =
            {
                Resources.TCM_SetUserInput,
                Resources.HP_PT_DAT_Types
            };

            foreach (string sxsd in xsds)
            {
                docSchema = new XmlDocument();
                docSchema.LoadXml(sxsd);
                // Forwarded with base so the call reaches the base class and not the throwing
                // overrides in this class.
                base.AddSchema(docSchema);
            }
        }
        #endregion

        #region constructor/destructors
        /// <summary>
        /// Parameterless form: the base class starts without a supplied source, then the schemas
        /// are added as in the other overloads.
        /// </summary>
        public CTCM_SetUserInput()
        {
            AddSchema();
        }

        public CTCM_SetUserInput(XmlDocument xmlDoc) 
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CTCM_SetUserInput(XmlReader xmlReader) 
            : base(xmlReader)
        {
            AddSchema();
        }

        public CTCM_SetUserInput(Stream xmlStream) 
            : base(xmlStream)
        {
            AddSchema();
        }

        public CTCM_SetUserInput(string xmlString) 
            : base(xmlString)
        {
            AddSchema();
        }

        public CTCM_SetUserInput(TextReader xmlTextReader) 
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        #region methods

        /// <summary>
        /// Rejects every attempt to add a schema from outside; the private AddSchema is the only
        /// path.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_SetUserInput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_SetUserInput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_SetUserInput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_SetUserInput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_SetUserInput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }
        #endregion
    }
}
