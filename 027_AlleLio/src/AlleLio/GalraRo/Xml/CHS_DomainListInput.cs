/*
 * Keeps a list of domain names in step with an XML document tied to the HS_DomainListInput and
 * HP_PT_DAT_Types schemas. Reading Domains rebuilds the list from the document's Domain and Name
 * nodes. Assigning Domains rebuilds the document from a skeleton resource, with one Domain element
 * per entry. DomainInList reads only the cached list, so it sees whatever the last read or write
 * of Domains left there. The static properties return new instances preloaded with known domains.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using AlleLio.GalraRo.Xml.Properties;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CHS_DomainListInput: CXmlBase
    {
        /// <summary>
        /// This cache is shared by Domains and DomainInList. It stays null after the parameterless
        /// constructor until Domains is read or assigned.
        /// </summary>
        protected List<CDomainValue> m_listDomains;

        /// <summary>
        /// Each step is wrapped so that a failure is rethrown as ChpqXmlException. The message
        /// starts with the failing statement's text, and the original exception is kept as the
        /// inner one.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xsd = null;
            string[] sXsd = null;
            try
            {
               sXsd = new string[2];
            }
            catch (Exception e)
            {
                throw new ChpqXmlException("sXsd = new string[2]; " + e.Message, e);
            }

            try
            {
                sXsd[0] = Resources.HS_DomainListInput;
            }
            catch (Exception e)
            {
                throw new ChpqXmlException("sXsd[0] = Properties.Resources.HS_DomainListInput; " + e.Message, e);
            }

            try
            {
                sXsd[1] = Resources.HP_PT_DAT_Types;
            }
            catch (Exception e)
            {
                throw new ChpqXmlException("sXsd[1] = Properties.Resources.HP_PT_DAT_Types; " + e.Message, e);
            }
            
            try
            {
                foreach (string s in sXsd)
                {
                    xsd = new XmlDocument();
                    xsd.LoadXml(s);
                    // The base overload is called directly because this class's own AddSchema
                    // overloads throw.
                    base.AddSchema(xsd);
                }
            }
            catch (Exception e)
            {
                throw new ChpqXmlException("foreach (string s in sXsd)" 
                    + " { xsd = new XmlDocument();" 
                    + " xsd.LoadXml(s);" 
                    + " base.AddSchema(xsd); } " 
                    + e.Message, e);
            }            
        }

        #region Constructors

        public CHS_DomainListInput()
        {
            AddSchema();
        }

        public CHS_DomainListInput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
            // Unlike the parameterless form, the input-taking constructors fill the cache from the
            // loaded document right after the schemas are added.
            GenerateDomainList();
        }

        public CHS_DomainListInput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();
            GenerateDomainList();
        }

        public CHS_DomainListInput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();
            GenerateDomainList();
        }

        public CHS_DomainListInput(string xmlString)
            : base(xmlString)
        {
            AddSchema();
            GenerateDomainList();
        }

        public CHS_DomainListInput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();
            GenerateDomainList();
        }
        #endregion Constructors

        #region Cloaking
        
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_DomainListInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_DomainListInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_DomainListInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_DomainListInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }

        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHS_DomainListInput() derived from XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion Cloaking

        public List<CDomainValue> Domains
        {
            get
            {
                // Every read discards the cached list and rebuilds it from the document. Changes
                // made to a previously returned list are lost unless that list is assigned back.
                GenerateDomainList();
                return m_listDomains;
            }
            set
            {
                // The assigned list is kept by reference, and the document is regenerated from it
                // at once. A null or empty list yields an empty document.
                m_listDomains = value;
                GenerateXmlDocument();
            }
        }

        /// <summary>
        /// Returns true when the cached list holds an equal CDomainValue, as judged by
        /// CDomainValue.Equals. With a list of FVE and BIOS, "bios" matches through the known kind,
        /// while a custom name matches only the same text ignoring case. A null name, an empty
        /// name, a name over 256 characters or a null cache all give false.
        /// </summary>
        public bool DomainInList(string sDomain)
        {
            bool bRet = false;
            CDomainValue domain = null;

            if (m_listDomains != null)
            {
                try
                {
                    domain = new CDomainValue(sDomain);
                }
                catch
                {
                    domain = null;
                }

                if (domain != null)
                {
                    if (sDomain != null)
                    {
                        if (sDomain != string.Empty)
                        {
                            try
                            {
                                bRet = m_listDomains.Contains(domain);
                            }
                            catch
                            {
                                bRet = false;
                            }
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        public void GenerateXmlDocument()
        {
            XmlDocument xDoc = new XmlDocument();

            // A null or empty list stores a new empty document in m_xDoc directly, without going
            // through Document.
            if (m_listDomains == null)
            {
                m_xDoc = xDoc;
                return;
            }
            if (m_listDomains.Count == 0)
            {
                m_xDoc = xDoc;
                return;
            }

            // The skeleton is assigned to Document before DomainsXpath and NSMgr are used, and
            // assigned again after the children are appended.
            xDoc.LoadXml(Resources.HS_DomainListInputSkeleton);
            Document = xDoc;
            string s = DomainsXpath;
            XmlNode Domains = xDoc.SelectSingleNode(s, NSMgr);
            XmlNode Domain = null;
            XmlNode Name = null;

            // If the skeleton has no node at DomainsXpath, no entries are written, but the
            // skeleton still becomes the document.
            if (Domains != null)
            {
                foreach (CDomainValue aDomain in m_listDomains)
                {
                    // Elements are created in the namespace manager's default namespace rather
                    // than in no namespace. Each entry becomes a Domain element with one Name
                    // child whose text is the entry's ToString, in list order.
                    Domain = xDoc.CreateElement(enNodes.Domain.ToString(), NSMgr.DefaultNamespace);
                    if (Domain != null)
                    {
                        Name = xDoc.CreateElement(enNodes.Name.ToString(), NSMgr.DefaultNamespace);
                        if (Name != null)
                        {
                            Name.InnerText = aDomain.ToString();
                            Domain.AppendChild(Name);
                            Domains.AppendChild(Domain);
                        }
                    }
                }
            }

            Document = xDoc;
        }

        private void GenerateDomainList()
        {
            // A missing or empty document leaves an empty list rather than null.
            if (this.Document == null)
            {
                GenerateList(0);
                return;
            }

            if (this.Document.OuterXml == string.Empty)
            {
                GenerateList(0);
                return;
            }

            string s = DomainXpath;
            XmlNode node = null;
            CDomainValue domain = null;

            XmlNodeList nodes = this.Document.SelectNodes(s, NSMgr);
            if (nodes == null)
            {
                GenerateList(0);
                return;
            }
            // The capacity matches the node count, but a Domain node without a Name child is
            // skipped, so Count can end lower. A name over 256 characters throws from CDomainValue
            // out to the caller.
            GenerateList(nodes.Count);
            foreach (XmlNode aNode in nodes)
            {
                s = DomainNameFromDomainXpath;
                node = aNode.SelectSingleNode(s, NSMgr);
                if (node != null)
                {
                    domain = new CDomainValue(node.InnerText);
                    if (domain != null)
                    {
                        m_listDomains.Add(domain);
                    }
                }
            }
        }

        private void GenerateList(int iCount)
        {
            // Always replaces the list object; iCount sets only the initial capacity.
            m_listDomains = new List<CDomainValue>(iCount);
        }

        public static CHS_DomainListInput PrebootDomainList
        {
            get
            {
                // Each read builds a fresh instance and assigns the list through Domains so the
                // document gets generated. The order is FVE then BIOS here, and FVE, BIOS, then OS
                // in FullDomainList.
                CHS_DomainListInput xmlKnownDomains = new CHS_DomainListInput();
                List<CDomainValue> Domains = new List<CDomainValue>();
                Domains.Add(new CDomainValue(CDomainValue.enKnown.FVE.ToString()));
                Domains.Add(new CDomainValue(CDomainValue.enKnown.BIOS.ToString()));
                xmlKnownDomains.Domains = Domains;
                return xmlKnownDomains; 
            }
        }

        public static CHS_DomainListInput FullDomainList
        {
            get
            {
                CHS_DomainListInput xmlKnownDomains = new CHS_DomainListInput();
                List<CDomainValue> Domains = new List<CDomainValue>();
                Domains.Add(new CDomainValue(CDomainValue.enKnown.FVE.ToString()));
                Domains.Add(new CDomainValue(CDomainValue.enKnown.BIOS.ToString()));
                Domains.Add(new CDomainValue(CDomainValue.enKnown.OS.ToString()));
                xmlKnownDomains.Domains = Domains;
                return xmlKnownDomains; 
            }
        }
    }
}
