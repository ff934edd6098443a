using System;
using System.Xml.Serialization;

namespace PolicyCompiler
{
    /// <summary>
    /// MFA policy data that can be boud to a PropertyGrid control for editing MFA policy. Also can serilize and deserilize policy data.
    /// 
    /// 
    /// IMPORTANT NOTE:
    /// Make sure any changes to the policy schema for either host policy, fw certificate or fw compiled policy reflects here and these changes are reflected in the the serilization/deserilaization code.
    /// </summary>
    [Serializable]
    public class MFAPolicyNode
    {
        public const string WARNING = "<-- DON'T EDIT THE NEXT SECTION MANUALLY. MANUAL CHANGE WILL CAUSE THE CONFIGURATION OPERATION TO FAIL. -->";


        [XmlElementAttribute("HostPolicy")]
        public HostPolicyNode HostPolicy { get; set; }

        [XmlElementAttribute("FWPolicy")]
        public FWPolicyNode FWPolicy { get; set; }

        /// <summary>
        /// Creates a default MFA Policy.
        /// </summary>
        public MFAPolicyNode()
        {
            // Child nodes are created up front so a fresh policy can be edited in a property grid
            // without null checks. When loading, XmlSerializer runs this constructor first, so any
            // element missing from the file keeps its default.
            HostPolicy = new HostPolicyNode();
            FWPolicy = new FWPolicyNode();
        }

    }

    /// <summary>
    /// Host policy.
    /// </summary>
    [Serializable]
    public class HostPolicyNode
    {
        [XmlElement("ClientPolicySchema")]
        public ClientPolicySchema HostPolicySchema { get; set; }

        /// <summary>
        /// Creates a default host policy.
        /// </summary>
        public HostPolicyNode()
        {
            HostPolicySchema = new ClientPolicySchema();
        }
    }

    /// <summary>
    /// Host policy data model.
    /// 
    /// </summary>
    [Serializable]
    public class ClientPolicySchema
    {
        public const string Factor_ = "Factor_";
        public const string General_Management = "General_Management";
        public const string OSLogin = "OSLogin";
        public const string OSLogin_StoredOSCredentials = "OSLogin_StoredOSCredentials";
        public const string WalkAwayLock = "WalkAwayLock";
        public const string VPNLogin = "VPNLogin";
        public const string Telemetry = "Telemetry";

        /// <summary>
        /// Matches the six sections the ClientPolicySchema constructor adds. Adding or removing a
        /// default section means updating this count too.
        /// </summary>
        public const int numOfXMLSections = 6;

        public const string Enabled = "Enabled";
        public const string IsEncryptedDriveRequiredForStoredCredentials = "IsEncryptedDriveRequiredForStoredCredentials";
        public const string IsPasswordRequestOnRestart = "IsPasswordRequestOnRestart";
        public const string IsNotPasswordRequestOnRestart = "IsNotPasswordRequestOnRestart";
        public const string MaxDeferment = "MaxDeferment";
        public const string MaxValidityHours = "MaxValidityHours";
        public const string MaxValidityHoursWhenLocked = "MaxValidityHoursWhenLocked";
        public const string PasswordComplexity = "PasswordComplexity";
        public const string SecureBTEnrollmentMessage = "SecureBTEnrollmentMessage";
        public const string SecureBTEnrollmentMessageEnabled = "SecureBTEnrollmentMessageEnabled";
        public const string SecurePinEnrollmentMessage = "SecurePinEnrollmentMessage";
        public const string SecurePinEnrollmentMessageEnabled = "SecurePinEnrollmentMessageEnabled";
        public const string SecurePinEvaluationMessage = "SecurePinEvaluationMessage";
        public const string SecurePinEvaluationMessageEnabled = "SecurePinEvaluationMessageEnabled";
        public const string TimeTolerance = "TimeTolerance";

        /// <summary>
        /// Setting values are strings, and enabled is written as "2", not "1". Both constructor
        /// defaults and any code that reads or writes "Enabled" must use these two constants rather
        /// than bool text.
        /// </summary>
        public const string ENABLED = "2";
        public const string DISABLED = "1";

        public const string OSLoginPasswordBlock = "OsLoginPasswordBlock";

        /// <summary>
        /// Spelled in uppercase, unlike the "true" used by the compiled policy's signed attribute.
        /// </summary>
        public const string SystemSettingTrue = "YES";
        public const string SystemSettingFalse = "NO";

        #region Client Policy Schema
        /// <summary>
        /// Each item is written as a &lt;Section&gt; element inside the &lt;Sections&gt; wrapper
        /// element.
        /// </summary>
        [XmlArrayItem(ElementName = "Section")]
        public System.Collections.ObjectModel.ObservableCollection<Section> Sections { get; set; }


        /// <summary>
        /// Creates a default set of HOST policy sections and its default settings.
        /// IMPORTANT NOTE: Make sure they're in sync with Windows Hello (MFA) HOST policy code.
        /// </summary>
        public ClientPolicySchema()
        {
            // Sections are serialized in the order they are added here, so this order is the
            // element order in the saved XML.
            var sections = new DefaultSectionCollection();
            sections.Add(new Section
            {
                Name = "General_Management",
               
                Settings = new[]
                {
                    new Setting{Name="Enabled",Value = ENABLED}
                }
            }
            );

            sections.Add(new Section
            {
                Name = "OSLogin",
                Settings = new[]
                {
                    new Setting{Name="Enabled",Value = DISABLED}
                }
            }
            );

            sections.Add(new Section
            {
                Name = "WalkAwayLock",
                Settings = new[]
                {
                    new Setting{Name="Enabled",Value = DISABLED},
                    new Setting{Name="TimeTolerance",Value = "5"}
                }
            }
            );

            // Setting names here must match the name constants above, because those constants are
            // the keys used to look settings up.
            sections.Add( new Section
            {
                Name = "OSLogin_StoredOSCredentials",
                Settings = new[]
                {
                    new Setting{Name="IsPasswordRequestOnRestart",Value = DISABLED},
                    new Setting{Name="MaxValidityHours",Value = "24"},
                    new Setting{Name="MaxValidityHoursWhenLocked",Value = "24"},
                    new Setting{Name="IsEncryptedDriveRequiredForStoredCredentials",Value = DISABLED},
                }
            }
            );

            sections.Add( new Section
            {
                Name = "VPNLogin",
                Settings = new[]
                {
                    new Setting{Name="Enabled",Value = DISABLED}
                }
            }
            );

            sections.Add(new Section
            {
                Name = "Telemetry",
                Settings = new[]
                {
                    new Setting{Name="Enabled",Value = DISABLED}
                }
            }
            );

            sections.MarkDefaults();
            Sections = sections;
        }

        /// <summary>
        /// Holds the default sections; a section added later with the same name as a default takes its place.
        /// </summary>
        [Serializable]
        private class DefaultSectionCollection : System.Collections.ObjectModel.ObservableCollection<Section>
        {
            private readonly System.Collections.Generic.List<Section> defaults = new System.Collections.Generic.List<Section>();

            public void MarkDefaults()
            {
                defaults.AddRange(this);
            }

            protected override void InsertItem(int index, Section item)
            {
                var old = item == null ? null : defaults.Find(d => d != null && d.Name == item.Name);
                if (old != null)
                {
                    defaults.Remove(old);
                    int at = IndexOf(old);
                    if (at >= 0)
                    {
                        RemoveItem(at);
                        if (at < index) index--;
                    }
                }
                base.InsertItem(index, item);
            }
        }
        #endregion
    }

    /// <summary>
    /// HOST policy setting code.
    /// 
    /// IMPORTANT NOTE: Make sure this code is in sync with Windows Hello (MFA) HOST policy data model.
    /// </summary>
    [Serializable]
    public class Section
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("Setting")]
        public Setting[] Settings { get; set; }

        /// <summary>
        /// Creates a default section with one setting.
        /// </summary>
        public Section()
        {
            // XmlSerializer needs this parameterless constructor. The single slot starts as null
            // and is replaced whenever Settings is assigned, as the object initializers in
            // ClientPolicySchema do.
            Settings = new Setting[1];
        }

        /// <summary>
        /// Creates a section with the number of settings specified by the caller.
        /// </summary>
        /// <param name="number">Number of settings the Section will contain</param>
        /// <exception cref="System.IndexOutOfRangeException"/>
        public Section(int number)
        {
            // Zero or a negative count is rejected, so a Section built this way always has at
            // least one (initially null) setting slot.
            if (number <= 0)
            {
                throw new IndexOutOfRangeException("The parameter provided must be grater than zero.");
            }

            Settings = new Setting[number];
        }
    }


    /// <summary>
    /// Firewall policy (CSP certificate and compiled policy).
    /// </summary>
    [Serializable]
    public class FWPolicyNode
    {
        #region Administrative Certificate
        [XmlElement("AdministrativeCertificate")]
        public AdministrativeCertificateNode AdministrativeCertificate { get; set; }
        #endregion

        #region Compiled Policy
        [XmlElement("CompiledPolicy")]
        public CompiledPolicyNode CompiledPolicy { get; set; }
        #endregion

        /// <summary>
        /// Creates a default firewall policy (CSP certificate and compiled policy).
        /// </summary>
        public FWPolicyNode()
        {
            this.AdministrativeCertificate = new AdministrativeCertificateNode();
            this.CompiledPolicy = new CompiledPolicyNode();
        }

    }
    [Serializable]
    public class CompiledPolicyNode
    {
        public const string BASE64 = "base64";
        public const string TRUE = "true";

        #region Firewall Compiled Policy
        [XmlAttribute("format")]
        public string format { get; set; }

        [XmlAttribute("signed")]
        public string signed { get; set; }

        /// <summary>
        /// Base64 encoded policy data.
        /// </summary>
        [XmlText]
        public string Policy { get; set; }
        #endregion

        /// <summary>
        /// Creates a default compiled policy data.
        /// </summary>
        public CompiledPolicyNode()
        {
            // These defaults are kept as strings. A loaded file overrides them only if it carries
            // its own format or signed attributes.
            this.format = BASE64;
            this.signed = TRUE;
        }
    }

    [Serializable]
    public class AdministrativeCertificateNode
    {
        public const string P7B = "p7b";

        #region Administrative Certificate
        [XmlAttribute("thumbprint")]
        public string thumbprint { get; set; }

        [XmlAttribute("format")]
        public string format { get; set; }

        /// <summary>
        /// Administrative Certificate chain.
        /// </summary>
        [XmlText]
        public string Certificate { get; set; }
        #endregion

        public AdministrativeCertificateNode()
        {
            // The thumbprint and certificate text have no default and stay null until they are set
            // or loaded.
            this.format = P7B;
        }
    }

    /// <summary>
    /// Host policy settings code.
    /// 
    /// IMPORTANT NOTE: Make sure this code is in sync with Windows Hello (MFA) HOST policy data model.
    /// </summary>
    [Serializable]
    public class Setting
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // GetAttribute does not move the reader. A missing attribute gives null for Name or
            // Value.
            this.Name = reader.GetAttribute("name");
            this.Value = reader.GetAttribute("value");
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Both attributes are always written, even when Name or Value is null.
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("value", this.Value);
        }
    }


    [Serializable]
    public class AdministrativeCertificate
    {
        #region Administrative Certificate
        [XmlAttribute("thumbprint")]
        public string Thumbprint { get; set; }

        [XmlAttribute("format")]
        public string Format { get; set; }

        private string certificate;
        #endregion

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.Format = reader.GetAttribute("format");
            this.Thumbprint = reader.GetAttribute("thumbprint");
            // ReadString takes the element's text content as the certificate chain. Call it only
            // after both attributes are read, since it moves the reader.
            this.certificate = reader.ReadString();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("thumbprint", this.Thumbprint);
            writer.WriteAttributeString("format", this.Format);
            writer.WriteString(this.certificate);
        }
    }

    [Serializable]
    public class CompiledPolicy
    {
        #region Firewall Compiled Policy
        [XmlAttribute("format")]
        public string Format { get; set; }

        [XmlAttribute("signed")]
        public bool Signed { get; set; }

        /// <summary>
        /// Base64 encoded policy data.
        /// </summary>
        private string policyBlob;
        #endregion

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.Format = reader.GetAttribute("format");
            // The comparison is exact and case-sensitive, so only lowercase "true" yields Signed =
            // true. "True" or "1" read as false.
            this.Signed = reader.GetAttribute("signed").Equals("true");
            this.policyBlob = reader.ReadString();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("format", this.Format);
            // Writes lowercase text so that a round trip through ReadXml gives back the same
            // Signed value.
            writer.WriteAttributeString("signed", this.Signed ? "true" : "false");
            writer.WriteString(this.policyBlob);
        }

    }
}
