/*
 * Wraps a keyboard-layout XML document. Every constructor registers the HP_KeyboardLayouts and
 * HP_PT_DAT_Types schema resources, and all public schema additions are blocked. It also builds
 * XPath strings by passing enKeyboardNodes names to pt. One path joins two steps to reach layout
 * nodes. The others are single steps named for use from a layout or character node.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CHP_KeyboardLayouts: CXmlBase
    {
        /// <summary>
        /// Each resource string is parsed into a fresh XmlDocument and handed to base.AddSchema in
        /// array order. The explicit base call bypasses the throwing overrides in this class.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsd = null;
            string[] sXsd = { 
                Resources.HP_KeyboardLayouts, 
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
        public CHP_KeyboardLayouts()
        {
            AddSchema();
        }

        /// <summary>
        /// The base constructor runs with the input first, and the schemas are attached afterwards
        /// in each constructor body.
        /// </summary>
        public CHP_KeyboardLayouts(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
        }

        public CHP_KeyboardLayouts(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
        }

        public CHP_KeyboardLayouts(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
        }

        public CHP_KeyboardLayouts(string xmlString)
            : base(xmlString)
        {
            AddSchema();
        }

        public CHP_KeyboardLayouts(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
        }
        #endregion Constructors

        #region Cloaking

        /// <summary>
        /// All five overloads throw, so the schema set stays fixed at the two resources loaded at
        /// construction.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_KeyboardLayouts() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_KeyboardLayouts() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_KeyboardLayouts() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_KeyboardLayouts() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHP_KeyboardLayouts() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion Cloaking

        #region Generated Xpath's

        public string LayoutXpath
        {
            get
            {
                // This is the only two-step path here: the pt result for the root name and the pt
                // result for Layout, joined by a slash.
                return pt(enKeyboardNodes.HP_KeyboardLayouts.ToString()) + "/" +
                    pt(enKeyboardNodes.Layout.ToString());
            }
        }

        public string CharacterXpathFromLayout
        {
            // This property and the ones below each return one pt result with no joining slash,
            // unlike LayoutXpath.
            get { return pt(enKeyboardNodes.Char.ToString()); }
        }

        public string UnicodeValueXpathFromCharacter
        {
            get { return pt(enKeyboardNodes.UV.ToString()); }
        }

        public string ScanCodeValueXpathFromCharacter
        {
            get { return pt(enKeyboardNodes.SC.ToString()); }
        }

        public string TextXpathFromLayout
        {
            get { return pt(enKeyboardNodes.Text.ToString()); }
        }

        public string NameXpathFromLayout
        {
            get { return pt(enKeyboardNodes.Name.ToString()); }
        }

        public string ShiftXpathFromCharacter
        {
            get { return pt(enKeyboardNodes.Shift.ToString()); }
        }
        #endregion Generated Xpath's
    }
}
