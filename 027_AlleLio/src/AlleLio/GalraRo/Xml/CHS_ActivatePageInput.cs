/*
 * Binds an XML wrapper to the HS_ActivatePageInput and HP_PT_DAT_Types schema resources. Each
 * constructor adds them once the base constructor has accepted the document, stream, reader or
 * string. Callers cannot add further schemas, because every public AddSchema overload throws.
 */
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CHS_ActivatePageInput: CXmlBase
    {
        /// <summary>
        /// Loads the two resource strings, in order, into separate XmlDocuments and registers each
        /// through base.AddSchema. Going through base is required because this class's own
        /// overloads throw. Reordering the array changes the order in which the base receives the
        /// schemas.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsd = null;
            string[] sXsd = { 
                Resources.HS_ActivatePageInput, 
                Resources.HP_PT_DAT_Types
           };
               
            foreach (string s in sXsd)
            {
                xsd = new XmlDocument();
                xsd.LoadXml(s);
                base.AddSchema(xsd);
            }
        }

        #region Constructors

        /// <summary>
        /// The parameterless form registers the schemas on an instance built with no input
        /// document.
        /// </summary>
        public CHS_ActivatePageInput()
        {
            AddSchema();
        }

        public CHS_ActivatePageInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHS_ActivatePageInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHS_ActivatePageInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHS_ActivatePageInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHS_ActivatePageInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion Constructors

        #region Cloaking
        
        /// <summary>
        /// Throwing here and in the four overloads below keeps the schema set fixed to the two
        /// embedded resources.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_ActivatePageInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_ActivatePageInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_ActivatePageInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_ActivatePageInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_ActivatePageInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion Cloaking
    }
}
