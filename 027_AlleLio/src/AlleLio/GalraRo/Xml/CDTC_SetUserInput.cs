/*
 * Wraps an XML message of the DTC_SetUserInput kind on top of CXmlBase and fixes its schemas to
 * two embedded resources. Every constructor hands its input to the base and then registers those
 * schemas through the private AddSchema, which calls the base implementation directly. The public
 * AddSchema overrides all throw, so the schema set cannot grow afterwards. A static property
 * builds a fresh instance from an embedded skeleton, and four string properties build paths to
 * fields under a token element, all sharing the same first six steps.
 */
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using System.IO;

#pragma warning disable 1591    // disable warnings on XML comments not present

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Strongly typed methods for accessing XML for DTC_SetUserInput
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CDTC_SetUserInput : CXmlBase
    {
        /// <summary>
        /// Registers the schemas with an explicit base.AddSchema call. An unqualified call with an
        /// XmlDocument would resolve to this class's override, which throws, so dropping the base
        /// qualifier would make every constructor fail.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsdDoc = null;

            string[] xsdSchemas = new string[]                          // must inculde any schemas referenced
            {
                Properties.Resources.DTC_SetUserInput,
                Properties.Resources.HP_PT_DAT_Types, 
            };

            foreach (string schema in xsdSchemas)
            {
                // A new XmlDocument is made for each entry instead of reloading one, so each
                // document passed to the base holds exactly one schema. LoadXml throws
                // XmlException if a resource is not well-formed XML.
                xsdDoc = new XmlDocument();
                xsdDoc.LoadXml(schema);
                base.AddSchema(xsdDoc);
            }
        }

        /// <summary>
        /// As in each constructor below, the body runs after the base constructor has taken the
        /// input, so the schemas are registered once the base part exists. This one implicitly uses
        /// the parameterless base constructor.
        /// </summary>
        public CDTC_SetUserInput()
        {
            AddSchema();
        }

        public CDTC_SetUserInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CDTC_SetUserInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CDTC_SetUserInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CDTC_SetUserInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CDTC_SetUserInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }

        #region not implemented base methods
        /// <summary>
        /// Each public AddSchema override throws ChpqXmlException, so callers of this class cannot
        /// add schemas beyond the two set up in the private AddSchema. The message directs them to
        /// the base class for a custom schema set.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDTC_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDTC_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDTC_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDTC_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CDTC_SetUserInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion

        /// <summary>
        /// Parses the embedded skeleton text on every read and wraps it in a new instance, so each
        /// caller gets an independent object that can be edited without affecting others. A
        /// malformed resource surfaces here as an XmlException.
        /// </summary>
        public static CDTC_SetUserInput DTC_SetUserInputSkeleton
        {
            get
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(Properties.Resources.DTC_SetUserInputSkeleton);
                return new CDTC_SetUserInput(xmlDoc);
            }
        }


        /// <summary>
        /// Returns the xpath to the OldAuthData of DTC_SetUserInput
        /// used by the PT Console to match xml-parse results to their respective gui widgets
        /// </summary>
        public string TokenOldAuthDataXpath
        {
            get
            {
                // Joins seven node names with '/', each passed through pt. The first six steps are
                // the same in all four path properties, so a change to the nesting above Token
                // must be repeated in each.
                return
                    pt(enNodes.DTC_SetUserInput.ToString()) + "/" +
                    pt(enNodes.SystemPolicy.ToString()) + "/" +
                    pt(enNodes.UserPolicy.ToString()) + "/" +
                    pt(enNodes.User.ToString()) + "/" +
                    pt(enNodes.Tokens.ToString()) + "/" +
                    pt(enNodes.Token.ToString()) + "/" +
                    pt(enNodes.OldAuthData.ToString());
            }
        }

        /// <summary>
        /// Returns the xpath to the NewAuthData of DTC_SetUserInput
        /// used by the PT Console to match xml-parse results to their respective gui widgets
        /// </summary>
        public string TokenNewAuthDataXpath
        {
            get
            {
                return
                    pt(enNodes.DTC_SetUserInput.ToString()) + "/" +
                    pt(enNodes.SystemPolicy.ToString()) + "/" +
                    pt(enNodes.UserPolicy.ToString()) + "/" +
                    pt(enNodes.User.ToString()) + "/" +
                    pt(enNodes.Tokens.ToString()) + "/" +
                    pt(enNodes.Token.ToString()) + "/" +
                    pt(enNodes.NewAuthData.ToString());
            }
        }

        /// <summary>
        /// Returns the xpath to the Command of DTC_SetUserInput
        /// used by the PT Console to match xml-parse results to their respective gui widgets
        /// </summary>
        public string TokenCommandXpath
        {
            get
            {
                return
                    pt(enNodes.DTC_SetUserInput.ToString()) + "/" +
                    pt(enNodes.SystemPolicy.ToString()) + "/" +
                    pt(enNodes.UserPolicy.ToString()) + "/" +
                    pt(enNodes.User.ToString()) + "/" +
                    pt(enNodes.Tokens.ToString()) + "/" +
                    pt(enNodes.Token.ToString()) + "/" +
                    pt(enNodes.Command.ToString());
            }
        }

        /// <summary>
        /// Returns the xpath to the Name of DTC_SetUserInput
        /// used by the PT Console to match xml-parse results to their respective gui widgets
        /// </summary>
        public string TokenNameXpath
        {
            get
            {
                return
                    pt(enNodes.DTC_SetUserInput.ToString()) + "/" +
                    pt(enNodes.SystemPolicy.ToString()) + "/" +
                    pt(enNodes.UserPolicy.ToString()) + "/" +
                    pt(enNodes.User.ToString()) + "/" +
                    pt(enNodes.Tokens.ToString()) + "/" +
                    pt(enNodes.Token.ToString()) + "/" +
                    pt(enNodes.Name.ToString());
            }
        }
    }
}
