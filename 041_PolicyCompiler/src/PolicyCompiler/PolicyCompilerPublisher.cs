/*
 * Defines the XML shape of the management document: a Management root with a version attribute,
 * holding one ManagedElement whose attributes identify the component and whose Profile element
 * carries the policy. The constructors fill in fixed defaults, so a freshly built tree serializes
 * complete, and XmlSerializer replaces those defaults with the file's values when reading.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PolicyCompiler
{
    [Serializable]
    [XmlRoot(ElementName = "Management", DataType = "string", IsNullable = true, Namespace = "www.Intel.com")]
    public class ManagementNode
    {
        public ManagementNode()
        {
            ManagedElement = new ManagedElementNode();
            // The version attribute defaults to the executing assembly's version; reading a file
            // overwrites it with the stored value.
            PluginVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private ManagedElementNode managedElement;
        private string pluginVersion;

        [XmlElement("ManagedElement")]
        public ManagedElementNode ManagedElement
        {
            get { return managedElement; }
            set { managedElement = value; }
        }

        [XmlAttribute("version")]
        public string PluginVersion
        {
            get { return pluginVersion; }
            set { pluginVersion = value; }
        }
    }

    [Serializable]
    public class ManagedElementNode
    {
        [XmlAttribute("component-id")]
        public string ComponentID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("capabilities")]
        public string Capabilities { get; set; }

        [XmlElement("Profile")]
        public MFAPolicyNode MFAPolicy { get; set; }

        /// <summary>
        /// Every attribute and the Profile node get values here, so an exported file carries them
        /// even when callers set nothing.
        /// </summary>
        public ManagedElementNode()
        {
            Type = "solution";
            Capabilities = "profile";
            MFAPolicy = new MFAPolicyNode();

            ComponentID = "b4efb937-7caf-4b51-bc30-2224c5790f11";

            Name = "Intel(R) Authenticate";

            Type = "solution";

            Capabilities = "profile";
        }
    }
}
