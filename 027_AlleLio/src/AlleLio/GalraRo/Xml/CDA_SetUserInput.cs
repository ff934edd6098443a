/*
 * Wraps an XML message carrying a user's new authentication data, validated against two embedded
 * schemas. Construction loads the schemas through the protected AddSchema(). Validate() discards
 * and rebuilds the schema set before delegating to the base validation. A static skeleton property
 * builds a fresh instance from an embedded template. GenerateNewAuthDataElement turns a
 * SecureString into a CDATA-wrapped element for the caller to insert. The public AddSchema
 * overrides all throw, so schema loading reaches the base implementation through base.AddSchema.
 */
namespace AlleLio.GalraRo.Xml
{
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using AlleLio.GalraRo.Xml.Properties;
using System.Security;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CDA_SetUserInput : CXmlBaseForBIOSDomain
    {
        protected void AddSchema()
        {
            string[] sXsd = new string[2];

            sXsd[0] = Resources.DA_SetUserInput;
            sXsd[1] = Resources.HP_PT_DAT_Types;

            this.AddSchema(sXsd);
        }

        protected void ResetDefaultSchema()
        {
            // The inherited m_xSchemaSet field is replaced by an empty XmlSchemaSet before
            // reloading, dropping whatever it held before the reset.
            m_xSchemaSet   = null;
            m_xSchemaSet   = new XmlSchemaSet();

            this.AddSchema();
        }

        /// <summary>
        /// Failures here are not wrapped: an XmlException from LoadXml propagates unchanged to the
        /// constructor or to Validate.
        /// </summary>
        protected void AddSchema(string[] saSchemae)
        {
            XmlDocument xsd = null;

            foreach (string s in saSchemae)
            {
                xsd = new XmlDocument();
                xsd.LoadXml(s);
                
                // Add the generated XSD from the derived class to the schema to validate.
                base.AddSchema(xsd);
            }
        }

        public CDA_SetUserInput()
        {
            this.AddSchema();
        }

        public CDA_SetUserInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            this.AddSchema();
        }

        public CDA_SetUserInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            this.AddSchema();
        }

        public CDA_SetUserInput(Stream xmlStream)
            : base(xmlStream)
        {
            this.AddSchema();
        }

        public CDA_SetUserInput(string xmlString)
            : base(xmlString)
        {
            this.AddSchema();
        }

        public CDA_SetUserInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            this.AddSchema();
        }

        public override bool Validate()
        {
            bool fReturn = false;

            // Because the set is rebuilt here, each call reparses both resource schema strings
            // before the base validation runs.
            this.ResetDefaultSchema();
            
            fReturn = base.Validate();

            return fReturn;
        } // End Validate().

        public static CDA_SetUserInput DA_SetUserInputSkeleton
        {
            get
            {
                // Each read parses the skeleton resource again and constructs a new instance, so a
                // caller can modify the result without affecting later reads.
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml(Resources.DA_SetUserInputSkeleton);
                CDA_SetUserInput x = new CDA_SetUserInput(xDoc);
                
                return x;
            }
        } // End DA_SetUserInputSkeleton.

        public XmlElement GenerateNewAuthDataElement(SecureString secNewAuthDataBase64)
        {
            XmlElement xeNewAuthData = null;

            // CreateElement only creates a node owned by this document; it is not inserted
            // anywhere, so the caller must append the returned element.
            xeNewAuthData = this.Document.CreateElement(enNodes.NewAuthData.ToString(), NSMgr.DefaultNamespace);

            // Atomize the new user password with CDATA.
            if ((0 < secNewAuthDataBase64.Length) && (xeNewAuthData != null))
            {
                // secNewAuthDataBase64 must not be null, because its Length is read in the
                // condition above. When Length is 0, the element comes back with no child.
                string s = new string(CPTConvert.SecureStringToUnicodeCharArray(secNewAuthDataBase64));
                // Putting the text in a CDATA section keeps characters such as < or & as written
                // instead of escaping them.
                XmlCDataSection xcdsNewAuthData = this.Document.CreateCDataSection(s);

                if (xcdsNewAuthData != null)
                {
                    xeNewAuthData.AppendChild(xcdsNewAuthData);
                }
            }

            return xeNewAuthData;
        } // End GenerateNewAuthDataElement().

        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
    } // End CDA_SetUserInput().
}
