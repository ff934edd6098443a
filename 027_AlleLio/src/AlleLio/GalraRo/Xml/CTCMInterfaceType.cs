/*
 * Collects interface entries under a named root, each entry being a class GUID with a set of token
 * kinds, and renders them as XML. Callers fill the live dictionaries returned by Interfaces and
 * Collection, then read Xml. Every access to Xml builds the markup as text and parses it into a
 * new XmlDocument.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CTCMInterfaceType
    {
        private Dictionary<string, CTCMInterfaceTypeNode> interfaceCollection;
        
        private string sRoot;

        public CTCMInterfaceType(string sName)
        {
            sRoot = sName;
            interfaceCollection = new Dictionary<string, CTCMInterfaceTypeNode>();
        }

        public string Root
        {
            get { return sRoot; }
            set { sRoot = value; }
        }

        public Dictionary<string, CTCMInterfaceTypeNode> Interfaces
        {
            get { return interfaceCollection; }
        }

        public XmlDocument Xml
        {
            get 
            {
                XmlDocument xRet = null;
                
                // An empty root name yields null instead of a document.
                if (sRoot == "")
                {
                    xRet = null;
                }
                else
                {
                    xRet = new XmlDocument();

                    string sXml = "<" + sRoot + ">\n";

                    // Only dictionary values are written; keys never appear in the output. Each
                    // entry becomes an Interface element with a CLSID child holding the GUID's
                    // text and a Tokens child holding one Token per enum value, named by ToString.
                    foreach (KeyValuePair<string, CTCMInterfaceTypeNode> kvp in interfaceCollection)
                    {
                        sXml += "<Interface>\n";
                        sXml += "<CLSID>\n";

                        sXml += kvp.Value.CLSID.ToString();

                        sXml += "</CLSID>\n";
                        sXml += "<Tokens>\n";

                        foreach (KeyValuePair<string, enTokenNameValue> kvp1 in kvp.Value.Collection)
                        {
                            sXml += "<Token>\n";
                            sXml += kvp1.Value.ToString();
                            sXml += "</Token>\n";
                        }

                        sXml += "</Tokens>\n";
                        sXml += "</Interface>\n";
                    }

                    sXml += "</" + sRoot + ">";
                    // LoadXml throws if the concatenated text is not well-formed XML.
                    xRet.LoadXml(sXml);
                }

                return xRet; 
            }
        }
    }

    [ComVisible(false)]
    public class CTCMInterfaceTypeNode
    {
        private CGuidType clsid;

        private Dictionary<string, enTokenNameValue> tokenCollection;

        public CTCMInterfaceTypeNode()
        {
            // A node built this way has a CGuidType with no value, so its CLSID element is written
            // empty.
            clsid = new CGuidType();
            tokenCollection = new Dictionary<string, enTokenNameValue>();
        }

        public CTCMInterfaceTypeNode(CGuidType guid)
        {
            clsid = guid;
            tokenCollection = new Dictionary<string, enTokenNameValue>();
        }

        public Dictionary<string, enTokenNameValue> Collection
        {
            get { return tokenCollection; }
        }

        public CGuidType CLSID
        {
            get { return clsid; }
            set { clsid = value; }
        }
    }
}
