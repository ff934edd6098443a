/*
 * Wraps an XML document bound only to the shared HP_PT_DAT_Types schema resource. Every
 * constructor registers it after the base constructor has run. The public schema-adding overloads
 * all throw, so this single schema is the full set for every instance.
 */
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CHP_PT_DAT_Types: CXmlBase
    {
        /// <summary>
        /// The array holds one entry, so the loop runs once. That resource string is parsed into an
        /// XmlDocument and passed to base.AddSchema, which skips the throwing overrides below. A
        /// malformed resource makes LoadXml throw out of the constructor.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsd = null;
            string[] sXsd = { 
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
        public CHP_PT_DAT_Types()
        {
            AddSchema();
        }

        /// <summary>
        /// The document reaches the base constructor before any schema exists on the instance. The
        /// schema follows in the constructor body.
        /// </summary>
        public CHP_PT_DAT_Types(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHP_PT_DAT_Types(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHP_PT_DAT_Types(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHP_PT_DAT_Types(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHP_PT_DAT_Types(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion Constructors

        #region Cloaking

        /// <summary>
        /// Each overload in this region rejects outside schema additions by throwing.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_PT_DAT_Types() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_PT_DAT_Types() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_PT_DAT_Types() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_PT_DAT_Types() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_PT_DAT_Types() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion Cloaking
    }
}
