/*
 * Translates policies in both directions between the nested tag-length-value bytes of a .pol file
 * and the PolicySpecificationType object model. FromPol walks the top-level tags and passes each
 * nested value to a private Parse method, which opens its own TlvDictionary over those bytes, so
 * the call tree follows the nesting of the file. Any tag that a level does not expect throws and
 * ends the whole import. ToPol runs the mirror path: each private ...ToTLV method fills a fresh
 * TlvDictionary and returns its TlvData, which the caller stores as the value of a parent tag. The
 * class has no fields, so each call depends only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PolicyCompiler
{
    /// <summary>
    /// Holds no state, so a new instance can be made for each conversion, as the Policy class does
    /// for both import and export.
    /// </summary>
    public class PolicyTlvCompiler
    {

        public UiSettingType GetUIOptions(string ui)
        {
            // Looks up a name read from the file in UiSettingType, ignoring case, so the
            // upper-case names that FactorDefinitionToTLV writes parse back to the same member.
            // Enum.Parse throws ArgumentException for a name that matches no member, which aborts
            // the FromPol call in progress.
            return (UiSettingType)Enum.Parse(typeof(UiSettingType), ui, true);
        }

        public ParameterType GetTypeOptions(string typeOp)
        {
            // Uses the same case-insensitive name lookup as GetUIOptions, for the PARAMETER_TYPE
            // string that ParameterDefinitionToTLV writes in upper case.
            return (ParameterType)Enum.Parse(typeof(ParameterType), typeOp, true);
        }

        public FactorTypes GetSecurityType(string securityType)
        {
            // Looks up the FACTOR_DEFINITION_TYPE string in FactorTypes, ignoring case; an unknown
            // name throws and stops the import.
            return (FactorTypes)Enum.Parse(typeof(FactorTypes), securityType, true);
        }

        /// <summary>
        /// Builds one action definition from the bytes of a POLICY_ACTIONS entry. Each tag
        /// overwrites its property, so a repeated tag keeps its last value. The Specified flags are
        /// set only for tags that are present, so ActionDefinitionToTLV writes back the same
        /// optional tags.
        /// </summary>
        private ActionDefinitionType ParsePolicyActionDefin(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            ActionDefinitionType actionDefinitions = new ActionDefinitionType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.ACTION_DEFINITION_NAME:
                        actionDefinitions.Name = tagValue.ValueToString();
                        // A stored name starting with Unattended_VPNLogin loses its 11-character
                        // Unattended_ prefix, so Unattended_VPNLogin becomes VPNLogin, and
                        // AttendedEnrollment is set to false. An ATTENDED_ENROLLMENT tag that
                        // comes later in the same entry overwrites that false.
                        if (!string.IsNullOrEmpty(actionDefinitions.Name) && actionDefinitions.Name.StartsWith("Unattended_VPNLogin"))
                        {
                            actionDefinitions.Name = actionDefinitions.Name.Substring("Unattended_".Length); // Remove "unattended" prefix
                            actionDefinitions.AttendedEnrollment = false;
                        }
                        break;
                    case PolicyTlvTag.ACTION_POLICY_ID:
                        actionDefinitions.Id = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_DISPLAY_NAME:
                        actionDefinitions.DisplayName = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME:
                        actionDefinitions.AuthenticationCachingTimeSpecified = true;
                        // The value is a count of seconds read as 16 bits and added to the zero
                        // DateTime. For example, 300 gives Ticks 3,000,000,000, which
                        // ActionDefinitionToTLV later divides back into seconds.
                        int AuthCachingTimeUI = tagValue.ValueToInt16();
                        actionDefinitions.AuthenticationCachingTime = new DateTime() + TimeSpan.FromSeconds(AuthCachingTimeUI);
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME:
                        actionDefinitions.CertificateTemplateName = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_CA_URL:
                        actionDefinitions.CaUrl = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_ATTENDED_ENROLLMENT:
                        actionDefinitions.AttendedEnrollment = tagValue.ValueToBool();
                        actionDefinitions.AttendedEnrollmentSpecified = true;
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_DESCRIPTION:
                        actionDefinitions.Description = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_IS_MANAGED:
                        actionDefinitions.IsManaged = tagValue.ValueToBool();
                        actionDefinitions.IsManagedSpecified = true;
                        break;
                    case PolicyTlvTag.ACTION_DEFINITION_WEB_SERVER:
                        actionDefinitions.WebServer = tagValue.ValueToString();
                        break;
                    default:
                        // An unlisted tag fails the whole import instead of being skipped, so an
                        // entry containing a tag that this method does not know cannot be read.
                        throw new Exception("Invalid Action Definition tag");
                }
            }
            return actionDefinitions;
        }

        /// <summary>
        /// Parses one POLICY_FACTORS entry. Scalar tags overwrite their property, while each
        /// FACTOR_PARAMETERS tag appends one parsed parameter definition, in the order that
        /// TagValues yields them.
        /// </summary>
        private FactorDefinitionType ParseFactorDefinitionType(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            FactorDefinitionType factorDefinitions = new FactorDefinitionType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.FACTOR_DEFINITION_NAME:
                        factorDefinitions.Name = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.FACTOR_DEFINITION_UI:
                        // The UI setting and the factor type are stored as member names and
                        // converted back through the case-insensitive Enum.Parse helpers; a name
                        // with no matching member throws here.
                        factorDefinitions.Ui = GetUIOptions(tagValue.ValueToString());
                        break;
                    case PolicyTlvTag.FACTOR_DEFINITION_ISCONTINUOUS:
                        factorDefinitions.IsContinuous = tagValue.ValueToBool();
                        break;
                    case PolicyTlvTag.FACTOR_DEFINITION_ISHARDENED:
                        factorDefinitions.IsHardened = tagValue.ValueToBool();
                        break;
                    case PolicyTlvTag.FACTOR_PARAMETERS:
                        factorDefinitions.ParameterDefinitions.Add(ParseFactorParamDefinition(tagValue.Value));
                        break;
                    case PolicyTlvTag.FACTOR_DEFINITION_TYPE:
                        factorDefinitions.FactorType = GetSecurityType(tagValue.ValueToString());
                        break;
                    default:
                        throw new Exception("Invalid Factor Definition tag");
                }
            }
            return factorDefinitions;
        }

        /// <summary>
        /// Parses one system-setting entry found under POLICY_SYSTEM_SETTINGS into a key and a
        /// normalized value; a repeated tag keeps its last value.
        /// </summary>
        private SystemSettingType ParseSystemSettingDefinition(byte[] data)
        {
            SystemSettingType system = new SystemSettingType();
            TlvDictionary tlv = new TlvDictionary(data);
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.POLICY_SYSTEM_SETTING_KEY:
                        system.Key = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.POLICY_SYSTEM_SETTING_VALUE:
                        string Value = tagValue.ValueToString();
                        // Normalizes yes/no spellings to the Policy constants and leaves any other
                        // text unchanged. Null becomes "", "yes" or "Yes" becomes
                        // Policy.SystemSettingTrue, "NO" becomes Policy.SystemSettingFalse, and
                        // "5" stays "5". The comparison ignores case under the current culture.
                        system.Value = string.IsNullOrEmpty(Value) ? "" : Value.Equals("Yes", StringComparison.CurrentCultureIgnoreCase) ? Policy.SystemSettingTrue : Value.Equals("No", StringComparison.CurrentCultureIgnoreCase) ? Policy.SystemSettingFalse : Value;
                        break;
                    default:
                        throw new Exception("Invalid System Setting Tag");
                }
            }
            return system;
        }

        /// <summary>
        /// Parses one FACTOR_PARAMETERS entry. Max and Min come from ValueToInt, and Type comes
        /// from the case-insensitive enum lookup, which throws on an unknown name; a repeated tag
        /// keeps its last value.
        /// </summary>
        private ParameterDefinitionType ParseFactorParamDefinition(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            ParameterDefinitionType factorParamDefs = new ParameterDefinitionType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.PARAMETER_NAME:
                        factorParamDefs.Name = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.PARAMETER_ISENROLLMENT:
                        factorParamDefs.IsEnrollment = tagValue.ValueToBool();
                        break;
                    case PolicyTlvTag.PARAMETER_TYPE:
                        factorParamDefs.Type = GetTypeOptions(tagValue.ValueToString());
                        break;
                    case PolicyTlvTag.PARAMETER_DEFAULT:
                        factorParamDefs.Default = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.PARAMETER_MAX:
                        factorParamDefs.Max = tagValue.ValueToInt();
                        break;
                    case PolicyTlvTag.PARAMETER_MIN:
                        factorParamDefs.Min = tagValue.ValueToInt();
                        break;
                    default:
                        throw new Exception("Invalid Parameter Definition tag");
                }
            }
            return factorParamDefs;
        }

        /// <summary>
        /// Parses one POLICY_DECLARATION_DECS entry: the declaration's own name, the name of the
        /// factor definition it refers to, and any number of parameter instances. Each
        /// FACTOR_DECLARATION_PARAMS tag appends one parameter instance.
        /// </summary>
        private FactorDeclarationType ParseFactorDecl(byte[] data, List<FactorDefinitionType> factorDefinitions)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            FactorDeclarationType factorDeclaration = new FactorDeclarationType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.FACTOR_DECLARATION_NAME:
                        factorDeclaration.Name = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.FACTOR_DECLARATION_DEFNAME:
                        factorDeclaration.DefinitionName = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.FACTOR_DECLARATION_PARAMS:
                        factorDeclaration.ParameterInstances.Add(ParseParameterInstance(tagValue.Value));
                        break;
                    default:
                        throw new Exception("Invalid Factor Declaration tag");
                }
            }
            return factorDeclaration;
        }

        /// <summary>
        /// Parses one POLICY_DECLARATION_INSTANCES entry. Each POLICY_INSTANCE_FACTORS tag adds one
        /// factor set, so a policy instance holds as many factor sets as the entry lists.
        /// </summary>
        private PolicyInstanceType ParsePolicyDecl(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            PolicyInstanceType policyInstance = new PolicyInstanceType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.POLICY_INSTANCE_ID:
                        policyInstance.PolicyId = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.POLICY_INSTANCE_FACTORS:
                        policyInstance.FactorSets.Add(ParsePolicyInstances(tagValue.Value));
                        break;
                    default:
                        throw new Exception("Invalid Policy Instance tag");
                }
            }
            return policyInstance;
        }

        /// <summary>
        /// Parses one factor set. Each FACTORSET_INSTANCES tag appends a factor instance, while
        /// FACTORSET_CONTINUOUS replaces the continuous settings, so only the last such tag counts.
        /// </summary>
        private FactorSetType ParsePolicyInstances(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            FactorSetType factorSet = new FactorSetType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.FACTORSET_INSTANCES:
                        factorSet.FactorInstances.Add(ParseFactorSettingInstance(tagValue.Value));
                        break;
                    case PolicyTlvTag.FACTORSET_CONTINUOUS:
                        factorSet.Continuous = ParseContinuous(tagValue.Value);
                        break;
                    default:
                        throw new Exception("Invalid Factor Settings tag");
                }
            }
            return factorSet;
        }

        /// <summary>
        /// Parses one factor instance: the declaration it uses, its Condition flag, and its
        /// parameter values, with each FACTOR_INSTANCE_PARAMS tag adding one.
        /// </summary>
        private FactorInstanceType ParseFactorSettingInstance(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            FactorInstanceType factorInstance = new FactorInstanceType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.FACTOR_INSTANCE_NAME:
                        factorInstance.DeclarationName = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.FACTOR_INSTANCE_CONDITION:
                        factorInstance.Condition = tagValue.ValueToBool();
                        break;
                    case PolicyTlvTag.FACTOR_INSTANCE_PARAMS:
                        factorInstance.ParameterInstances.Add(ParseParameterInstance(tagValue.Value));
                        break;
                    default:
                        throw new Exception("Invalid Factor Instance tag");
                }
            }
            return factorInstance;
        }

        /// <summary>
        /// Reads the continuous-check block that FactorSetToTLV always writes: one bool flag and
        /// two integer check values.
        /// </summary>
        private ContinuousType ParseContinuous(byte[] data)
        {
            ContinuousType continuousInstance = new ContinuousType();
            TlvDictionary tlv = new TlvDictionary(data);
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.CONTINUOUS_ISFORCE:
                        continuousInstance.ForceContinuous = tagValue.ValueToBool();
                        break;
                    case PolicyTlvTag.CONTINUOUS_DISCONNECT:
                        continuousInstance.DisconnectCheck = tagValue.ValueToInt();
                        break;
                    case PolicyTlvTag.CONTINUOUS_RECONNECT:
                        continuousInstance.ReconnectCheck = tagValue.ValueToInt();
                        break;
                    default:
                        throw new Exception("Invalid Continuous tag");
                }
            }
            return continuousInstance;
        }

        /// <summary>
        /// Leaf of both the declaration tree and the instance tree: a definition name paired with
        /// its value, both kept as strings.
        /// </summary>
        private ParameterInstanceType ParseParameterInstance(byte[] data)
        {
            TlvDictionary tlv = new TlvDictionary(data);
            ParameterInstanceType pamameterInstance = new ParameterInstanceType();
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                switch (tagValue.Tag)
                {
                    case PolicyTlvTag.PARAMETER_INSTANCE_NAME:
                        pamameterInstance.DefinitionName = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.PARAMETER_INSTANCE_VALUE:
                        pamameterInstance.Value = tagValue.ValueToString();
                        break;
                    default:
                        throw new Exception("Invalid Parameter Instance tag");
                }
            }
            return pamameterInstance;
        }

        /// <summary>
        /// Always writes Name and Id; every other field is written only when present. Strings are
        /// written only when non-empty, and flagged values only when their Specified flag is set.
        /// An empty string therefore leaves no tag, and after re-import that property keeps the
        /// value that a new ActionDefinitionType starts with.
        /// </summary>
        private byte[] ActionDefinitionToTLV(ActionDefinitionType actionDefinition)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_NAME, actionDefinition.Name);
            tlv.AddToDictionary(PolicyTlvTag.ACTION_POLICY_ID, actionDefinition.Id);
            if (!string.IsNullOrEmpty(actionDefinition.DisplayName))
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_DISPLAY_NAME, actionDefinition.DisplayName);
            if (!string.IsNullOrEmpty(actionDefinition.Description))
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_DESCRIPTION, actionDefinition.Description);
            if (actionDefinition.AuthenticationCachingTimeSpecified)
            {
                // Turns the DateTime back into whole seconds: Ticks 3,000,000,000 divided by
                // 10,000,000 ticks per second gives 300. Integer division drops any fraction of a
                // second.
                long authCachingTimeSeconds = (actionDefinition.AuthenticationCachingTime.Ticks / (TimeSpan.TicksPerSecond));
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME, authCachingTimeSeconds);
            }
            if (!string.IsNullOrEmpty(actionDefinition.CertificateTemplateName))
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME, actionDefinition.CertificateTemplateName);
            if (!string.IsNullOrEmpty(actionDefinition.CaUrl))
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_CA_URL, actionDefinition.CaUrl);
            if (!string.IsNullOrEmpty(actionDefinition.WebServer))
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_WEB_SERVER, actionDefinition.WebServer);
            if (actionDefinition.AttendedEnrollmentSpecified)
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_ATTENDED_ENROLLMENT, actionDefinition.AttendedEnrollment);
            if (actionDefinition.IsManagedSpecified)
                tlv.AddToDictionary(PolicyTlvTag.ACTION_DEFINITION_IS_MANAGED, actionDefinition.IsManaged);
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes every field of a factor definition unconditionally, with enum members as
        /// upper-case invariant names, then nests one FACTOR_PARAMETERS entry per parameter
        /// definition in list order.
        /// </summary>
        private byte[] FactorDefinitionToTLV(FactorDefinitionType factorDefinition)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DEFINITION_NAME, factorDefinition.Name);
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DEFINITION_UI, factorDefinition.Ui.ToString().ToUpperInvariant());
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DEFINITION_ISCONTINUOUS, factorDefinition.IsContinuous);
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DEFINITION_ISHARDENED, factorDefinition.IsHardened);
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DEFINITION_TYPE, factorDefinition.FactorType.ToString().ToUpperInvariant());
            foreach (ParameterDefinitionType parameterDefinition in factorDefinition.ParameterDefinitions)
            {
                tlv.AddToDictionary(PolicyTlvTag.FACTOR_PARAMETERS, ParameterDefinitionToTLV(parameterDefinition));
            }
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes all six parameter fields unconditionally; the type is written by name in upper
        /// case so that GetTypeOptions can read it back.
        /// </summary>
        private byte[] ParameterDefinitionToTLV(ParameterDefinitionType parameterDefinitionType)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_NAME, parameterDefinitionType.Name);
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_ISENROLLMENT, parameterDefinitionType.IsEnrollment);
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_TYPE, parameterDefinitionType.Type.ToString().ToUpperInvariant());
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_DEFAULT, parameterDefinitionType.Default);
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_MAX, parameterDefinitionType.Max);
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_MIN, parameterDefinitionType.Min);
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes the declaration's name and definition name, then one FACTOR_DECLARATION_PARAMS
        /// entry per parameter instance, matching what ParseFactorDecl reads.
        /// </summary>
        private byte[] FactorDeclarationToTLV(FactorDeclarationType factorDeclaration)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DECLARATION_NAME, factorDeclaration.Name);
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_DECLARATION_DEFNAME, factorDeclaration.DefinitionName);
            foreach (ParameterInstanceType paramInstance in factorDeclaration.ParameterInstances)
            {
                tlv.AddToDictionary(PolicyTlvTag.FACTOR_DECLARATION_PARAMS, ParameterInstanceToTLV(paramInstance));
            }
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes the policy id, then one POLICY_INSTANCE_FACTORS entry per factor set, matching
        /// what ParsePolicyDecl reads.
        /// </summary>
        private byte[] PolicyInstanceToTLV(PolicyInstanceType policyInstanceType)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.POLICY_INSTANCE_ID, policyInstanceType.PolicyId);
            foreach (FactorSetType factorSet in policyInstanceType.FactorSets)
            {
                tlv.AddToDictionary(PolicyTlvTag.POLICY_INSTANCE_FACTORS, FactorSetToTLV(factorSet));
            }
            return tlv.TlvData;
        }

        //Creates New TLV Dictionary from a SystemSettingAction
        private byte[] SystemSettingToTLV(SystemSettingType systemSettingType)
        {
            TlvDictionary tlv = new TlvDictionary();
            //Get Key & Value
            tlv.AddToDictionary(PolicyTlvTag.POLICY_SYSTEM_SETTING_KEY, systemSettingType.Key);
            // The value is written as stored; the yes/no normalization happens only on import, in
            // ParseSystemSettingDefinition.
            tlv.AddToDictionary(PolicyTlvTag.POLICY_SYSTEM_SETTING_VALUE, systemSettingType.Value);
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes the factor instances, then a continuous block built in its own TlvDictionary.
        /// That block is written even for a set with no instances, and Continuous must not be null
        /// because its fields are read directly.
        /// </summary>
        private byte[] FactorSetToTLV(FactorSetType factorSetType)
        {
            TlvDictionary tlv = new TlvDictionary();
            foreach (FactorInstanceType factorInstance in factorSetType.FactorInstances)
            {
                tlv.AddToDictionary(PolicyTlvTag.FACTORSET_INSTANCES, FactorInstanceToTLV(factorInstance));
            }
            TlvDictionary tlv2 = new TlvDictionary();
            ContinuousType continuous = factorSetType.Continuous;
            tlv2.AddToDictionary(PolicyTlvTag.CONTINUOUS_ISFORCE, continuous.ForceContinuous);
            tlv2.AddToDictionary(PolicyTlvTag.CONTINUOUS_DISCONNECT, continuous.DisconnectCheck);
            tlv2.AddToDictionary(PolicyTlvTag.CONTINUOUS_RECONNECT, continuous.ReconnectCheck);
            tlv.AddToDictionary(PolicyTlvTag.FACTORSET_CONTINUOUS, tlv2.TlvData);
            return tlv.TlvData;
        }

        /// <summary>
        /// Writes the declaration name and Condition, then one FACTOR_INSTANCE_PARAMS entry per
        /// parameter instance.
        /// </summary>
        private byte[] FactorInstanceToTLV(FactorInstanceType factorInstance)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_INSTANCE_NAME, factorInstance.DeclarationName);
            tlv.AddToDictionary(PolicyTlvTag.FACTOR_INSTANCE_CONDITION, factorInstance.Condition);
            foreach (ParameterInstanceType parameterInstance in factorInstance.ParameterInstances)
            {
                tlv.AddToDictionary(PolicyTlvTag.FACTOR_INSTANCE_PARAMS, ParameterInstanceToTLV(parameterInstance));
            }
            return tlv.TlvData;
        }

        private byte[] ParameterInstanceToTLV(ParameterInstanceType parameterInstanceType)
        {
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_INSTANCE_NAME, parameterInstanceType.DefinitionName);
            tlv.AddToDictionary(PolicyTlvTag.PARAMETER_INSTANCE_VALUE, parameterInstanceType.Value);
            return tlv.TlvData;
        }

        /// <summary>
        /// Converts a .pol file to PolicySpecificationType
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public PolicySpecificationType FromPol(byte[] data)
        {
            PolicySpecificationType polcompiled = new PolicySpecificationType();
            TlvDictionary tlv = new TlvDictionary(data);
            // If the top-level dictionary gives no TagValues collection, the import stops here
            // with Invalid TLV before any field is read.
            if (tlv.TagValues == null)
            {
                throw new Exception("Invalid TLV");
            }

            //Defaults for major and minor digits in schema    
            int givenMajorSchemaVersion = polcompiled.PolicySchemaMajorVersion;

            // Both version numbers start from the defaults of a new PolicySpecificationType. A
            // file without schema version tags therefore compares as equal to the compiler's own
            // version in the check after the loop.
            int givenMinorSchemaVersion = polcompiled.PolicySchemaMinorVersion;


            // Handles the top-level tags one by one, in the order TagValues yields them. Most fill
            // a scalar, while the container tags open a nested TlvDictionary and dispatch its
            // entries to the Parse methods.
            foreach (TlvDictionary.TagValue tagValue in tlv.TagValues)
            {
                PolicyTlvTag tag = tagValue.Tag;
                switch (tag)
                {
                    case PolicyTlvTag.POLICY_ID:
                        polcompiled.PolicyIdentifier = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.POLICY_VERSION:
                        polcompiled.PolicyVersion = tagValue.ValueToInt();
                        break;
                    case PolicyTlvTag.SPEC_VERSION:
                        polcompiled.SpecVersion = tagValue.ValueToString();
                        break;
                    case PolicyTlvTag.POLICY_DATE:
                        polcompiled.PolicyUpdateDate = tagValue.ValueToString();
                        break;
                    //Adds System Setting Actions to PolicySpecificationType
                    case PolicyTlvTag.POLICY_SYSTEM_SETTINGS:
                        // Each inner entry is parsed as one setting, whatever its own tag is;
                        // ToPol writes every setting under POLICY_SYSTEM_SETTING.
                        TlvDictionary tlv2 = new TlvDictionary(tagValue.Value);
                        foreach (TlvDictionary.TagValue tlvValue in tlv2.TagValues)
                        {
                            polcompiled.SystemSettings.SystemSetting.Add(ParseSystemSettingDefinition(tlvValue.Value));
                        }
                        break;
                    case PolicyTlvTag.POLICY_DEFINITION:
                        // The definitions block may mix action and factor definitions. Each goes
                        // to its own list in the order read, and any other inner tag throws.
                        TlvDictionary tlv3 = new TlvDictionary(tagValue.Value);
                        foreach (TlvDictionary.TagValue tlvValue in tlv3.TagValues)
                        {
                            tag = tlvValue.Tag;
                            switch (tag)
                            {
                                case PolicyTlvTag.POLICY_ACTIONS:
                                    polcompiled.Definitions.ActionDefinitions.Add(ParsePolicyActionDefin(tlvValue.Value));
                                    break;
                                case PolicyTlvTag.POLICY_FACTORS:
                                    polcompiled.Definitions.FactorDefinitions.Add(ParseFactorDefinitionType(tlvValue.Value));
                                    break;
                                default:
                                    throw new Exception("Invalid Policy Definition tag");
                            }
                        }
                        break;
                    case PolicyTlvTag.POLICY_SCEHMA_MAJOR_VERSION:
                        {
                            // Only the local variable and the Specified flag change here.
                            // polcompiled.PolicySchemaMajorVersion keeps its default, and the
                            // number from the file is used only in the version check after the
                            // loop; the minor version below is handled the same way.
                            givenMajorSchemaVersion = tagValue.ValueToInt();
                            polcompiled.PolicySchemaMajorVersionSpecified = true;
                        }
                        break;
                    case PolicyTlvTag.POLICY_SCEHMA_MINOR_VERSION:
                        {
                            givenMinorSchemaVersion = tagValue.ValueToInt();
                            polcompiled.PolicySchemaMinorVersionSpecified = true;
                        }
                        break;
                    case PolicyTlvTag.POLICY_DECLERATION:
                        // The declarations block carries factor declarations and policy instances.
                        // Because ToPol drops unnamed and repeated declarations before writing, a
                        // file produced by ToPol holds at most one declaration per name.
                        TlvDictionary tlv4 = new TlvDictionary(tagValue.Value);
                        foreach (TlvDictionary.TagValue tlvValue in tlv4.TagValues)
                        {
                            tag = tlvValue.Tag;
                            switch (tag)
                            {
                                case PolicyTlvTag.POLICY_DECLARATION_DECS:
                                    polcompiled.Declarations.FactorDeclarations.Add(ParseFactorDecl(tlvValue.Value, polcompiled.Definitions.FactorDefinitions));
                                    break;
                                case PolicyTlvTag.POLICY_DECLARATION_INSTANCES:
                                    polcompiled.Declarations.PolicyInstances.Add(ParsePolicyDecl(tlvValue.Value));
                                    break;
                                default:
                                    throw new Exception("Invalid Policy Declaration tag");
                            }
                        }
                        break;
                    case PolicyTlvTag.FORMAT_VERSION:
                        // The format versions are optional. Setting their Specified flags lets
                        // ToPol write them back only when the file contained them.
                        polcompiled.FormatVersion = tagValue.ValueToInt();
                        polcompiled.FormatVersionSpecified = true;
                        break;
                    case PolicyTlvTag.MINIMAL_FORMAT_VERSION:
                        polcompiled.MinimalFormatVersion = tagValue.ValueToInt();
                        polcompiled.MinimalFormatVersionSpecified = true;
                        break;
                    default:
                        throw new Exception("Invalid Policy tag");
                }
            }

            // versionComparator throws if the file's schema is newer than the model's defaults,
            // returns false when they match, and returns true when the file is older, so
            // upgradePolicyVersion is reached only for older files.
            if (versionComparator(givenMajorSchemaVersion, givenMinorSchemaVersion, polcompiled))
            {
                upgradePolicyVersion(givenMajorSchemaVersion, givenMinorSchemaVersion, polcompiled);
            }

            return polcompiled;
        }

        /// <summary>
        /// Compares a file's schema version with the one carried by policySpecification, which
        /// FromPol passes with its defaults untouched. If those were 1.0, then 2.0 would throw on
        /// the major number, 1.1 would throw on the minor number, 1.0 would return false, and 0.7
        /// would return true. Minor numbers are compared only when the major numbers are equal.
        /// </summary>
        public bool versionComparator(int givenMajorVersion, int givenMinorVersion, PolicySpecificationType policySpecification)
        {
            //Checks if given major number is greater than compiler's schema major number
            if (givenMajorVersion > policySpecification.PolicySchemaMajorVersion)
            {
                throw new Exception(String.Format("Invalid Schema Major version {0}.  Compiler only supports up to Major version {1}.", givenMajorVersion, policySpecification.PolicySchemaMajorVersion));
            }

            //Checks if given minor number is greater then compiler's schema minor while the major numbers match
            if ((givenMajorVersion == policySpecification.PolicySchemaMajorVersion) && (givenMinorVersion > policySpecification.PolicySchemaMinorVersion))
            {
                throw new Exception(String.Format("Invalid Schema Minor version {0}.  Compiler only supports up to Minor version {1}.", givenMinorVersion, policySpecification.PolicySchemaMinorVersion));
            }
            //returns false if policy schema major and minor numbers equal compiler's schema major and minor numbers
            if (givenMajorVersion == policySpecification.PolicySchemaMajorVersion && givenMinorVersion == policySpecification.PolicySchemaMinorVersion)
            {
                return false;
            }
            //returns true if policy schema major and/or minor numbers are not equal to compiler's schema major and/or minor numbers
            else
            {
                return true;
            }
        }

        public void upgradePolicyVersion(int givenMajorSchemaVersion, int givenMinorSchemaVersion, PolicySpecificationType pol)
        {
        }

        /// <summary>
        /// Converts a PolicySpecificationType to .pol
        /// </summary>
        /// <param name="policySpecification"></param>
        /// <returns></returns>
        public byte[] ToPol(PolicySpecificationType policySpecification)
        {
            // Builds the top-level dictionary in a fixed order: identity and version tags, schema
            // version, definitions, system settings, then declarations. Each parent block gets the
            // TlvData of a nested dictionary as its value.
            TlvDictionary tlv = new TlvDictionary();
            tlv.AddToDictionary(PolicyTlvTag.POLICY_ID, policySpecification.PolicyIdentifier);
            tlv.AddToDictionary(PolicyTlvTag.POLICY_VERSION, policySpecification.PolicyVersion);
            if (policySpecification.FormatVersionSpecified)
                tlv.AddToDictionary(PolicyTlvTag.FORMAT_VERSION, policySpecification.FormatVersion);
            if (policySpecification.MinimalFormatVersionSpecified)
                tlv.AddToDictionary(PolicyTlvTag.MINIMAL_FORMAT_VERSION, policySpecification.MinimalFormatVersion);
            tlv.AddToDictionary(PolicyTlvTag.SPEC_VERSION, policySpecification.SpecVersion);
            tlv.AddToDictionary(PolicyTlvTag.POLICY_DATE, policySpecification.PolicyUpdateDate);

            // The schema version written is the compiler's own, taken from a fresh
            // PolicySpecificationType, not the one held in policySpecification.
            PolicySpecificationType PolSchema = new PolicySpecificationType();
            tlv.AddToDictionary(PolicyTlvTag.POLICY_SCEHMA_MAJOR_VERSION, PolSchema.PolicySchemaMajorVersion);
            tlv.AddToDictionary(PolicyTlvTag.POLICY_SCEHMA_MINOR_VERSION, PolSchema.PolicySchemaMinorVersion);

            // Action definitions are written before factor definitions inside one
            // POLICY_DEFINITION block; FromPol accepts the two kinds in either order.
            TlvDictionary tlv2 = new TlvDictionary();
            foreach (ActionDefinitionType actionDefinition in policySpecification.Definitions.ActionDefinitions)
            {
                tlv2.AddToDictionary(PolicyTlvTag.POLICY_ACTIONS, ActionDefinitionToTLV(actionDefinition));
            }
            foreach (FactorDefinitionType factorDefinition in policySpecification.Definitions.FactorDefinitions)
            {
                tlv2.AddToDictionary(PolicyTlvTag.POLICY_FACTORS, FactorDefinitionToTLV(factorDefinition));
            }
            tlv.AddToDictionary(PolicyTlvTag.POLICY_DEFINITION, tlv2.TlvData);
            TlvDictionary tlv3 = new TlvDictionary();
            // Tracks declaration names already written. A declaration with a null or empty name is
            // skipped, and only the first of several with the same name is kept, so names A, B, A
            // give two entries, A then B.
            Dictionary<string, bool> facDefs = new Dictionary<string, bool>();
            foreach (FactorDeclarationType factorDeclaration in policySpecification.Declarations.FactorDeclarations)
            {
                if (!String.IsNullOrEmpty(factorDeclaration.Name) && (!facDefs.ContainsKey(factorDeclaration.Name)))
                {
                    tlv3.AddToDictionary(PolicyTlvTag.POLICY_DECLARATION_DECS, FactorDeclarationToTLV(factorDeclaration));
                    facDefs[factorDeclaration.Name] = true;
                }
            }
            // Policy instances are written without any filtering by name, one entry each, in list
            // order.
            foreach (PolicyInstanceType policyInstance in policySpecification.Declarations.PolicyInstances)
            {
                tlv3.AddToDictionary(PolicyTlvTag.POLICY_DECLARATION_INSTANCES, PolicyInstanceToTLV(policyInstance));
            }

            //Adding system settings actions to TLV
            if (policySpecification.SystemSettings.SystemSetting != null)
            {
                // When the settings list is null, the whole POLICY_SYSTEM_SETTINGS tag is left out
                // instead of being written empty.
                TlvDictionary tlv4 = new TlvDictionary();
                foreach (SystemSettingType systemSetting in policySpecification.SystemSettings.SystemSetting)
                {
                    tlv4.AddToDictionary(PolicyTlvTag.POLICY_SYSTEM_SETTING, SystemSettingToTLV(systemSetting));
                }
                tlv.AddToDictionary(PolicyTlvTag.POLICY_SYSTEM_SETTINGS, tlv4.TlvData);
            }

            tlv.AddToDictionary(PolicyTlvTag.POLICY_DECLERATION, tlv3.TlvData);

            // These bytes are what Policy.ExportToPol returns and what FromPol reads back into a
            // model.
            return tlv.TlvData;
        }

    }
}
