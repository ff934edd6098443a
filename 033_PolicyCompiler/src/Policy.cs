using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace PolicyCompiler
{
    /// <summary>
    /// Wraps a PolicySpecificationType and moves it between XML and the binary .pol form; both
    /// import paths repair the model before it is used.
    /// </summary>
    public class Policy
    {
        public const string OSLoginPasswordBlock = "OsLoginPasswordBlock";

        public const string SystemSettingTrue = "YES";

        public const string SystemSettingFalse = "NO";

        public const string Action_WalkAwayLockName = "WalkAwayLock";

        public const string Action_OSLoginName = "OSLogin";

        public const string Action_VPNLoginName = "VPNLogin";

        /// <summary>
        /// Constructor new policy
        /// </summary>
        public Policy()
        {
            Model = new PolicySpecificationType();
        }

        /// <summary>
        /// Constructor with policy specification type
        /// </summary>
        /// <param name="policySpecification"></param>
        public Policy(PolicySpecificationType policySpecification)
        {
            Model = policySpecification;
        }

        /// <summary>
        /// Name comparisons here are exact and case-sensitive, so "walkawaylock" does not match.
        /// </summary>
        private bool IsWAL(string Name)
        {
            return Name.Equals(Action_WalkAwayLockName);
        }
        private bool IsOsLogin(string Name)
        {
            return Name.Equals(Action_OSLoginName);
        }
        private bool IsVPN(string Name)
        {
            return Name.Equals(Action_VPNLoginName);
        }

        /// <summary>
        /// Acts as wrapper to access the Os login action defined in the policy
        /// </summary>
        public ActionDefinitionType OsLogin
        {
            get
            {
                // Only the first action named OSLogin is returned; null when the policy has none,
                // which FixSystemSettings uses as its switch.
                return Model.Definitions.ActionDefinitions.FirstOrDefault(def => Action_OSLoginName.Equals(def.Name));
            }

        }
        /// <summary>
        /// Underlying policy specification
        /// </summary>
        public PolicySpecificationType Model { get; private set; }

        /// <summary>
        /// Returns the current format version
        /// </summary>
        public int FormatVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the minimal format version that supports this policy
        /// </summary>
        public int MinimalFormatVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// .pol
        /// </summary>
        public byte[] importPol { get; private set; }


        /// <summary>
        /// Import XML file
        /// </summary>
        /// <param name="stream"></param>
        public void ImportXml(Stream stream)
        {
            // Rewinds first so a stream that was just written or partly read is deserialized from
            // its start.
            stream.Position = 0;
            XmlSerializer deserializer = new XmlSerializer(typeof(PolicySpecificationType));
            Model = (PolicySpecificationType)deserializer.Deserialize(stream);
            FixPolicy();
        }

        /// <summary>
        /// Export xml file
        /// </summary>
        /// <param name="stream"></param>
        public void ToXml(Stream stream)
        {
            stream.Position = 0;
            XmlSerializer serializer = new XmlSerializer(typeof(PolicySpecificationType));
            serializer.Serialize(stream, Model);
            stream.Flush();
        }

        /// <summary>
        /// Import pol file
        /// </summary>
        /// <param name="pol"></param>
        public void ImportFromPol(byte[] pol)
        {
            // Keeps the raw bytes as given, before any repair, so callers can still see the file
            // that was actually imported.
            importPol = pol;
            PolicyTlvCompiler compiler = new PolicyTlvCompiler();
            Model = compiler.FromPol(pol);
            FixPolicy();
        }

        /// <summary>
        /// Export pol file
        /// </summary>
        public byte[] ExportToPol()
        {
            PolicyTlvCompiler compiler = new PolicyTlvCompiler();
            return compiler.ToPol(Model);
        }

        private void FixPolicy()
        {
            // Runs on both XML and .pol import, so both produce the same repaired model.
            FixSystemSettings();
            // Stamps the model as schema 1.0 whatever the file declared; FromPol has already
            // rejected anything newer.
            FixCompilerVersion();
        }

        /// <summary>
        /// Backwards compatibility for Os login password block
        /// </summary>
        private void FixSystemSettings()
        {
            //Should be able to import policies that do not have OsPwBlk option
            if (OsLogin != null)
            {
                // Older policies may lack this key; only the first matching setting is touched.
                SystemSettingType osLoginPasswordBlock = Model.SystemSettings.SystemSetting.FirstOrDefault(setting => setting.Key == OSLoginPasswordBlock);

                if (osLoginPasswordBlock != null)
                {
                    // Upper-casing makes "yes" or "No" compare equal to SystemSettingTrue and
                    // SystemSettingFalse.
                    osLoginPasswordBlock.Value = osLoginPasswordBlock.Value.ToUpper();
                }
                else
                {
                    // A missing key is added as "NO", so the password block stays off for policies
                    // that never set it.
                    Model.SystemSettings.SystemSetting.Add(new SystemSettingType() { Key = OSLoginPasswordBlock, Value = SystemSettingFalse });
                }
            }
        }

        private void FixCompilerVersion()
        {
            Model.PolicySchemaMajorVersion = 1;
            Model.PolicySchemaMajorVersionSpecified = true;
            Model.PolicySchemaMinorVersion = 0;
            Model.PolicySchemaMinorVersionSpecified = true;
        }
    }

}
