/*
 * Ties an XML message document to two embedded schema resources and forbids adding more
 * afterwards. Each constructor hands its input to the base class, then calls the private
 * AddSchema(). That method reads the message schema and the HP_PT_DAT_Types schema from resources,
 * parses each into an XmlDocument and passes it to the base implementation. The five public
 * AddSchema overloads are overridden to throw ChpqXmlException, so schema registration happens
 * only inside this class.
 */
namespace AlleLio.GalraRo.Xml
{
    using System;
    using System.IO;
    using System.Xml;

    using AlleLio.GalraRo.Xml.Properties;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CDA_GetAllInfoOutput : CXmlBase
    {
        /// <summary>
        /// Every stage is wrapped separately. Whatever fails, the caller gets a ChpqXmlException
        /// whose text names the stage's source line ahead of the original message, with the
        /// original as InnerException.
        /// </summary>
        void AddSchema()
        {
            XmlDocument xsd = null;

            string[] sXsd = null;

            try
            {
                sXsd = new string[2];
            }
            catch (Exception ex)
            {
                throw new ChpqXmlException("sXsd = new string[2]; " + ex.Message, ex);
            }

            try
            {
                sXsd[0] = Properties.Resources.DA_GetAllInfoOutput;
            }
            catch (Exception ex)
            {
                throw new ChpqXmlException("sXsd[0] = Properties.Resources.DA_GetAllInfoOutput; " + ex.Message, ex);
            }
            
            try
            {
                sXsd[1] = Properties.Resources.HP_PT_DAT_Types;
            }
            catch (Exception ex)
            {
                throw new ChpqXmlException("sXsd[1] = Properties.Resources.HP_PT_DAT_Types; " + ex.Message, ex);
            }
          
            try
            {
                // Order is fixed by the array: index 0 is the message schema and index 1 is the
                // shared HP_PT_DAT_Types schema.
                foreach (string s in sXsd)
                {
                    xsd = new XmlDocument();
                    // Malformed resource text makes LoadXml throw an XmlException, which the catch
                    // below wraps.
                    xsd.LoadXml(s);
                    // The explicit base call is required, because a virtual call would land on the
                    // override further down and throw.
                    base.AddSchema(xsd);
                }
            }
            catch (Exception ex)
            {
                throw new ChpqXmlException("foreach (string s in sXsd) { xsd = new XmlDocument(); xsd.LoadXml(s); base.AddSchema(xsd); } " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The schemas are registered last in every constructor, after the base class has processed
        /// the document source.
        /// </summary>
        public CDA_GetAllInfoOutput()
        {
            this.AddSchema();
        }

        public CDA_GetAllInfoOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            this.AddSchema();
        }

        public CDA_GetAllInfoOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            this.AddSchema();
        }

        public CDA_GetAllInfoOutput(Stream xmlStream)
            : base(xmlStream)
        {
            this.AddSchema();
        }

        public CDA_GetAllInfoOutput(string xmlString)
            : base(xmlString)
        {
            this.AddSchema();
        }

        public CDA_GetAllInfoOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            this.AddSchema();
        }

        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_GetAllInfoOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        
        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_GetAllInfoOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_GetAllInfoOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_GetAllInfoOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDA_GetAllInfoOutput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
    } // End CDA_GetAllInfoOutput().
}
