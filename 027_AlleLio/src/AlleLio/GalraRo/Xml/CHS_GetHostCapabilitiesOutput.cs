/*
 * Wraps the base XML document class for the host-capabilities output message, registering a fixed
 * pair of embedded schemas on every instance and blocking any further schema additions. Each
 * constructor hands its input to the matching base constructor and then calls the private
 * AddSchema, which goes through base.AddSchema so the throwing public overrides below are
 * bypassed.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;

using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CHS_GetHostCapabilitiesOutput : CXmlBase
    {
        /// <summary>
        /// Parses each embedded schema string into its own XmlDocument and registers it through
        /// base.AddSchema. Calling base matters here, because the overrides in this class throw.
        /// The output schema is registered before the shared types schema, in array order.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDocPT_HS_GetHostCapabilitiesOutput = null;

            string[] schemaSet = { Resources.HS_GetHostCapabilitiesOutput
                                   , Resources.HP_PT_DAT_Types };

            foreach ( string schemaString in schemaSet )
            {
                // A fresh document is used for each schema, so malformed schema text makes LoadXml
                // throw XmlException out of the constructor before any later schema is added.
                xmlDocPT_HS_GetHostCapabilitiesOutput = new XmlDocument();
                xmlDocPT_HS_GetHostCapabilitiesOutput.LoadXml(schemaString);

                base.AddSchema(xmlDocPT_HS_GetHostCapabilitiesOutput);
            }
        }

        public CHS_GetHostCapabilitiesOutput()
            : base()
        {
            AddSchema();
        }

        public CHS_GetHostCapabilitiesOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHS_GetHostCapabilitiesOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHS_GetHostCapabilitiesOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHS_GetHostCapabilitiesOutput(String xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHS_GetHostCapabilitiesOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }

        /// <summary>
        /// All five public overloads reject callers with ChpqXmlException, so an instance keeps
        /// only the two schemas registered at construction.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(String xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_GetHostCapabilitiesOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
    }
}
