/*
 * Wraps an XML message of the HPM_GetInput kind on CXmlBase with its schema set fixed at
 * construction. Each constructor passes its input to the base and then loads the HPM_GetInput
 * schema and the shared HP_PT_DAT_Types schema from embedded resources. The public AddSchema
 * overrides all throw, so no other schemas can be added later.
 */
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using System.IO;

#pragma warning disable 1591    // disable warnings on XML comments not present

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Strongly typed methods for accessing XML for HPM_GetInput
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CHPM_GetInput : CXmlBase
    {
        /// <summary>
        /// Calls base.AddSchema rather than AddSchema so the call reaches the base implementation.
        /// The unqualified XmlDocument overload is this class's override, which throws.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsdDoc = null;

            string[] xsdSchemas = new string[]                          // must inculde any schemas referenced
            {
                Properties.Resources.HPM_GetInput,
                Properties.Resources.HP_PT_DAT_Types, 
            };

            foreach (string schema in xsdSchemas)
            {
                // Each schema gets its own XmlDocument. LoadXml throws XmlException if the
                // resource text is not well-formed.
                xsdDoc = new XmlDocument();
                xsdDoc.LoadXml(schema);
                base.AddSchema(xsdDoc);
            }
        }

        /// <summary>
        /// The base constructor runs first, so schemas are added after the base has received the
        /// input.
        /// </summary>
        public CHPM_GetInput()
        {
            AddSchema();
        }

        public CHPM_GetInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHPM_GetInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHPM_GetInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHPM_GetInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHPM_GetInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }

        #region not implemented base methods
        /// <summary>
        /// These overrides throw ChpqXmlException for every input type, which leaves the private
        /// AddSchema as the only path that registers schemas.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
    }
}
