/*
 * Fixes an XML wrapper to the HPM_SetInput and HP_PT_DAT_Types schema resources. Every constructor
 * registers them after the base constructor has taken the input. All public schema-adding
 * overloads throw, so callers cannot change this schema set.
 */
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CHPM_SetInput: CXmlBase
    {
        /// <summary>
        /// Parses each resource string into its own XmlDocument, in array order, and passes it to
        /// base.AddSchema. Calling the base overload directly is what avoids the overrides below,
        /// which throw. A malformed resource makes LoadXml throw out of the constructor.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsd = null;
            string[] sXsd = { 
                Resources.HPM_SetInput, 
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

        public CHPM_SetInput()
        {
            AddSchema();
        }

        /// <summary>
        /// The base constructor takes the document first. The schemas are added afterwards, in the
        /// constructor body.
        /// </summary>
        public CHPM_SetInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHPM_SetInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHPM_SetInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHPM_SetInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHPM_SetInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion Constructors

        #region Cloaking
        
        /// <summary>
        /// Every overload in this region throws, including this one, so nothing outside the private
        /// method can add a schema.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_SetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_SetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_SetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_SetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_SetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion Cloaking
    }
}
