/*
 * Wraps a capabilities-output XML document and registers the schemas that match its version. Each
 * constructor lets the base class take in the document first, then calls the private AddSchema,
 * which reads the version through GetVersion and loads the version 1 or version 2 output schema
 * plus the shared types schema. The public AddSchema overloads all throw, so only the private
 * overload reaches the base class, through base.AddSchema.
 */
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Schema FORMAT is:
    /// <TCM_GetCapabilitiesOutput>
    ///     <FamilyID></FamilyID>
    ///     <ModelID></ModelID>
    ///     <SkuNumber></SkuNumber>
    ///     <ProcessorType></ProcessorType>
    ///     <AssetNumber></AssetNumber>
    ///     <Manufacturer></Manufacturer>
    ///     <HardwareDataRevision></HardwareDataRevision>
    ///     <BIOSModel></BIOSModel>
    /// </TCM_GetCapabilitiesOutput>
    /// </summary>
    [ComVisible(false)]
    public class CTCM_GetCapabilitiesOutput : CXmlBase
    {
        #region Local Data

        #endregion

        #region private Methods
        /// <summary>
        /// Must run after the base constructor has loaded the document, because the schema choice
        /// depends on the version read from it. For example, a version of "2" loads
        /// TCM_GetCapabilitiesOutput_v2 and then HP_PT_DAT_Types.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument docSchema = null;
            string strVersion = string.Empty;

            // The first slot is a placeholder; it is filled below or the method throws, so LoadXml
            // never receives the empty string.
            string[] xsds = 
            {
                string.Empty,
                Resources.HP_PT_DAT_Types
            };

            strVersion = GetVersion();

            if (strVersion == "1")
            {
                xsds[0] = Resources.TCM_GetCapabilitiesOutput;
            }
            else if (strVersion == "2")
            {
                xsds[0] = Resources.TCM_GetCapabilitiesOutput_v2;
            }
            else
            {
                // An empty version, which GetVersion returns when the lookup fails, also lands
                // here and aborts construction.
                throw new ChpqXmlException("Unsupported version '" + strVersion + "' in TCM_GetCapabilitiesOutput.");
            }

            foreach (string sxsd in xsds)
            {
                docSchema = new XmlDocument();
                docSchema.LoadXml(sxsd);
                // Calls the base implementation directly; the overrides in this class would throw.
                base.AddSchema(docSchema);
            }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Returns the text of the node at VersionXpath, or an empty string when the lookup fails
        /// for any reason, since every exception is swallowed.
        /// </summary>
        public string GetVersion()
        {
            string strRetVal = string.Empty;

            try
            {
                XmlNode node = m_xDoc.SelectSingleNode(VersionXpath, m_xNameSpaceMgr);
                // A missing node leaves node null, so this line throws and the catch yields the
                // empty result.
                strRetVal = node.InnerText;
            }
            catch
            {
                //
                // if any problems so far, just return empty string
                //
            }

            return strRetVal;
        }

        #endregion

        #region constructor/destructors
        /// <summary>
        /// With no source passed, the version comes from whatever state the base class starts in;
        /// if that gives no "1" or "2", AddSchema throws here.
        /// </summary>
        public CTCM_GetCapabilitiesOutput()
        {
            AddSchema();
        }

        public CTCM_GetCapabilitiesOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CTCM_GetCapabilitiesOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CTCM_GetCapabilitiesOutput(Stream xmlStream) 
            : base(xmlStream)
        {
            AddSchema();
        }

        public CTCM_GetCapabilitiesOutput(string xmlString) 
            : base(xmlString)
        {
            AddSchema();
        }

        public CTCM_GetCapabilitiesOutput(TextReader xmlTextReader) 
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion

        #region methods
        /// <summary>
        /// Refuses extra schemas, so callers cannot change the set chosen at construction.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_GetCapabilitiesOutput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_GetCapabilitiesOutput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_GetCapabilitiesOutput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_GetCapabilitiesOutput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CTCM_GetCapabilitiesOutput() derived from XmlBase(). " +
                "Instantiate XmlBase() instead");
        }
        #endregion
    }
}
