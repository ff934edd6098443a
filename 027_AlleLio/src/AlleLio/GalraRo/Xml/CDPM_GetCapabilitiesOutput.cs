/*
 * Holds an XML document checked against two schemas taken from embedded resources. Every
 * constructor lets the base class take the document source, then calls the private AddSchema().
 * That method loads the message schema followed by HP_PT_DAT_Types and registers each through
 * base.AddSchema. The public AddSchema overloads are all overridden to throw, so callers cannot
 * extend the schema set.
 */
namespace AlleLio.GalraRo.Xml
{
    using System.IO;
    using System.Xml;

    using AlleLio.GalraRo.Xml.Properties;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CDPM_GetCapabilitiesOutput : CXmlBase
    {
        /// <summary>
        /// Exceptions are not wrapped here. A malformed resource surfaces as the XmlException from
        /// LoadXml, and it escapes from whichever constructor was used.
        /// </summary>
        void AddSchema()
        {
            XmlDocument xsd = null;

            string[] sXsd = new string[2];

            sXsd[0] = Properties.Resources.DPM_GetCapabilitiesOutput;
            sXsd[1] = Properties.Resources.HP_PT_DAT_Types;

            foreach (string s in sXsd)
            {
                // A separate XmlDocument per string is needed because LoadXml discards any earlier
                // content.
                xsd = new XmlDocument();
                xsd.LoadXml(s);
                // This must name base explicitly; dispatching through the virtual method would
                // reach the throwing override in this class.
                base.AddSchema(xsd);
            }
        }

        public CDPM_GetCapabilitiesOutput()
        {
            this.AddSchema();
        }

        public CDPM_GetCapabilitiesOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            this.AddSchema();
        }

        public CDPM_GetCapabilitiesOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            this.AddSchema();
        }

        public CDPM_GetCapabilitiesOutput(Stream xmlStream)
            : base(xmlStream)
        {
            this.AddSchema();
        }

        public CDPM_GetCapabilitiesOutput(string xmlString)
            : base(xmlString)
        {
            this.AddSchema();
        }

        public CDPM_GetCapabilitiesOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            this.AddSchema();
        }

        /// <summary>
        /// Each override throws ChpqXmlException unconditionally, so only the private path above,
        /// which bypasses them, can register schemas.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDPM_GetCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDPM_GetCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDPM_GetCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDPM_GetCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDPM_GetCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
    } // End CDPM_GetCapabilitiesOutput().
}
