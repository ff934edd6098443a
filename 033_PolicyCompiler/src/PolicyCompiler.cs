namespace PolicyCompiler {
    using System.Linq;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("PolicySpecification", Namespace="", IsNullable=false)]
    public class PolicySpecificationType : MfaBase {
        
        private PolicySystemSettingsType systemSettingsField;
        
        private PolicyDefinitionType definitionsField;
        
        private PolicyDeclarationType declarationsField;
        
        private string policyIdentifierField;
        
        private int policyVersionField;
        
        private string specVersionField;
        
        private string policyUpdateDateField;
        
        private int policySchemaMajorVersionField;
        
        private bool policySchemaMajorVersionFieldSpecified;
        
        private int policySchemaMinorVersionField;
        
        private bool policySchemaMinorVersionFieldSpecified;
        
        private int formatVersionField;
        
        private bool formatVersionFieldSpecified;
        
        private int minimalFormatVersionField;
        
        private bool minimalFormatVersionFieldSpecified;
        
        public PolicySpecificationType() {
            this.declarationsField = new PolicyDeclarationType();
            this.definitionsField = new PolicyDefinitionType();
            this.systemSettingsField = new PolicySystemSettingsType();
            this.policySchemaMajorVersionField = 1;
            this.policySchemaMinorVersionField = 0;
        }
        
        /// <remarks/>
        public PolicySystemSettingsType SystemSettings {
            get {
                return this.systemSettingsField;
            }
            set {
                this.systemSettingsField = value;
            }
        }
        
        /// <remarks/>
        public PolicyDefinitionType Definitions {
            get {
                return this.definitionsField;
            }
            set {
                this.definitionsField = value;
            }
        }
        
        /// <remarks/>
        public PolicyDeclarationType Declarations {
            get {
                return this.declarationsField;
            }
            set {
                this.declarationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolicyIdentifier {
            get {
                return this.policyIdentifierField;
            }
            set {
                this.policyIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PolicyVersion {
            get {
                return this.policyVersionField;
            }
            set {
                this.policyVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SpecVersion {
            get {
                return this.specVersionField;
            }
            set {
                this.specVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolicyUpdateDate {
            get {
                return this.policyUpdateDateField;
            }
            set {
                this.policyUpdateDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PolicySchemaMajorVersion {
            get {
                return this.policySchemaMajorVersionField;
            }
            set {
                this.policySchemaMajorVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PolicySchemaMajorVersionSpecified {
            get {
                return this.policySchemaMajorVersionFieldSpecified;
            }
            set {
                this.policySchemaMajorVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PolicySchemaMinorVersion {
            get {
                return this.policySchemaMinorVersionField;
            }
            set {
                this.policySchemaMinorVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PolicySchemaMinorVersionSpecified {
            get {
                return this.policySchemaMinorVersionFieldSpecified;
            }
            set {
                this.policySchemaMinorVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FormatVersion {
            get {
                return this.formatVersionField;
            }
            set {
                this.formatVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormatVersionSpecified {
            get {
                return this.formatVersionFieldSpecified;
            }
            set {
                this.formatVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinimalFormatVersion {
            get {
                return this.minimalFormatVersionField;
            }
            set {
                this.minimalFormatVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimalFormatVersionSpecified {
            get {
                return this.minimalFormatVersionFieldSpecified;
            }
            set {
                this.minimalFormatVersionFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolicySpecificationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ContinuousType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FactorInstanceType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FactorSetType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolicyInstanceType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterInstanceType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FactorDeclarationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolicyDeclarationType))]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterDefinitionType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FactorDefinitionType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ActionDefinitionType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolicyDefinitionType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SystemSettingType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolicySystemSettingsType))]
    public abstract class MfaBase {
        public virtual object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return null;
        }
        public virtual bool IsFindable() {
            return true;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class PolicySystemSettingsType : MfaBase {
        
        private System.Collections.Generic.List<SystemSettingType> systemSettingField;
        
        public PolicySystemSettingsType() {
            this.systemSettingField = new System.Collections.Generic.List<SystemSettingType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SystemSetting")]
        public System.Collections.Generic.List<SystemSettingType> SystemSetting {
            get {
                return this.systemSettingField;
            }
            set {
                this.systemSettingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class PolicyDefinitionType : MfaBase {
        
        private System.Collections.Generic.List<ActionDefinitionType> actionDefinitionsField;
        
        private System.Collections.Generic.List<FactorDefinitionType> factorDefinitionsField;
        
        public PolicyDefinitionType() {
            this.factorDefinitionsField = new System.Collections.Generic.List<FactorDefinitionType>();
            this.actionDefinitionsField = new System.Collections.Generic.List<ActionDefinitionType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ActionDefinition", IsNullable=false)]
        public System.Collections.Generic.List<ActionDefinitionType> ActionDefinitions {
            get {
                return this.actionDefinitionsField;
            }
            set {
                this.actionDefinitionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FactorDefinition", IsNullable=false)]
        public System.Collections.Generic.List<FactorDefinitionType> FactorDefinitions {
            get {
                return this.factorDefinitionsField;
            }
            set {
                this.factorDefinitionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class PolicyDeclarationType : MfaBase {
        
        private System.Collections.Generic.List<FactorDeclarationType> factorDeclarationsField;
        
        private System.Collections.Generic.List<PolicyInstanceType> policyInstancesField;
        
        public PolicyDeclarationType() {
            this.policyInstancesField = new System.Collections.Generic.List<PolicyInstanceType>();
            this.factorDeclarationsField = new System.Collections.Generic.List<FactorDeclarationType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FactorDeclaration", IsNullable=false)]
        public System.Collections.Generic.List<FactorDeclarationType> FactorDeclarations {
            get {
                return this.factorDeclarationsField;
            }
            set {
                this.factorDeclarationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("PolicyInstance", IsNullable=false)]
        public System.Collections.Generic.List<PolicyInstanceType> PolicyInstances {
            get {
                return this.policyInstancesField;
            }
            set {
                this.policyInstancesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class SystemSettingType : MfaBase {
        
        private string keyField;
        
        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((SystemSettingType)x).Key.Equals(this.Key)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ContinuousType : MfaBase {
        
        private bool forceContinuousField;
        
        private int disconnectCheckField;
        
        private int reconnectCheckField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForceContinuous {
            get {
                return this.forceContinuousField;
            }
            set {
                this.forceContinuousField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DisconnectCheck {
            get {
                return this.disconnectCheckField;
            }
            set {
                this.disconnectCheckField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReconnectCheck {
            get {
                return this.reconnectCheckField;
            }
            set {
                this.reconnectCheckField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class FactorInstanceType : MfaBase {
        
        private System.Collections.Generic.List<ParameterInstanceType> parameterInstancesField;
        
        private string declarationNameField;
        
        private bool conditionField;
        
        public FactorInstanceType() {
            this.parameterInstancesField = new System.Collections.Generic.List<ParameterInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ParameterInstance")]
        public System.Collections.Generic.List<ParameterInstanceType> ParameterInstances {
            get {
                return this.parameterInstancesField;
            }
            set {
                this.parameterInstancesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeclarationName {
            get {
                return this.declarationNameField;
            }
            set {
                this.declarationNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((FactorInstanceType)x).DeclarationName.Equals(this.DeclarationName)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ParameterInstanceType : MfaBase {
        
        private string definitionNameField;
        
        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefinitionName {
            get {
                return this.definitionNameField;
            }
            set {
                this.definitionNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((ParameterInstanceType)x).DefinitionName.Equals(this.DefinitionName)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class FactorSetType : MfaBase {
        
        private System.Collections.Generic.List<FactorInstanceType> factorInstancesField;
        
        private ContinuousType continuousField;
        
        public FactorSetType() {
            this.continuousField = new ContinuousType();
            this.factorInstancesField = new System.Collections.Generic.List<FactorInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FactorInstance")]
        public System.Collections.Generic.List<FactorInstanceType> FactorInstances {
            get {
                return this.factorInstancesField;
            }
            set {
                this.factorInstancesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ContinuousType Continuous {
            get {
                return this.continuousField;
            }
            set {
                this.continuousField = value;
            }
        }
        
        public override bool IsFindable() {
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class PolicyInstanceType : MfaBase {
        
        private System.Collections.Generic.List<FactorSetType> factorSetsField;
        
        private string policyIdField;
        
        public PolicyInstanceType() {
            this.factorSetsField = new System.Collections.Generic.List<FactorSetType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FactorSet")]
        public System.Collections.Generic.List<FactorSetType> FactorSets {
            get {
                return this.factorSetsField;
            }
            set {
                this.factorSetsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolicyId {
            get {
                return this.policyIdField;
            }
            set {
                this.policyIdField = value;
            }
        }

        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((PolicyInstanceType)x).PolicyId.Equals(this.PolicyId)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class FactorDeclarationType : MfaBase {
        
        private System.Collections.Generic.List<ParameterInstanceType> parameterInstancesField;
        
        private string nameField;
        
        private string definitionNameField;
        
        public FactorDeclarationType() {
            this.parameterInstancesField = new System.Collections.Generic.List<ParameterInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ParameterInstance")]
        public System.Collections.Generic.List<ParameterInstanceType> ParameterInstances {
            get {
                return this.parameterInstancesField;
            }
            set {
                this.parameterInstancesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefinitionName {
            get {
                return this.definitionNameField;
            }
            set {
                this.definitionNameField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((FactorDeclarationType)x).Name.Equals(this.Name)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ParameterDefinitionType : MfaBase {
        
        private string nameField;
        
        private bool isEnrollmentField;
        
        private ParameterType typeField;
        
        private string defaultField;
        
        private int minField;
        
        private int maxField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsEnrollment {
            get {
                return this.isEnrollmentField;
            }
            set {
                this.isEnrollmentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ParameterType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((ParameterDefinitionType)x).Name.Equals(this.Name)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class FactorDefinitionType : MfaBase {
        
        private System.Collections.Generic.List<ParameterDefinitionType> parameterDefinitionsField;
        
        private string nameField;
        
        private UiSettingType uiField;
        
        private bool isContinuousField;
        
        private bool isHardenedField;
        
        private FactorTypes factorTypeField;
        
        public FactorDefinitionType() {
            this.parameterDefinitionsField = new System.Collections.Generic.List<ParameterDefinitionType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ParameterDefinition")]
        public System.Collections.Generic.List<ParameterDefinitionType> ParameterDefinitions {
            get {
                return this.parameterDefinitionsField;
            }
            set {
                this.parameterDefinitionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public UiSettingType Ui {
            get {
                return this.uiField;
            }
            set {
                this.uiField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsContinuous {
            get {
                return this.isContinuousField;
            }
            set {
                this.isContinuousField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsHardened {
            get {
                return this.isHardenedField;
            }
            set {
                this.isHardenedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FactorTypes FactorType {
            get {
                return this.factorTypeField;
            }
            set {
                this.factorTypeField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((FactorDefinitionType)x).Name.Equals(this.Name)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ActionDefinitionType : MfaBase {
        
        private string nameField;
        
        private string idField;
        
        private System.DateTime authenticationCachingTimeField;
        
        private bool authenticationCachingTimeFieldSpecified;
        
        private string certificateTemplateNameField;
        
        private string oidField;
        
        private string caUrlField;
        
        private bool attendedEnrollmentField;
        
        private bool attendedEnrollmentFieldSpecified;
        
        private string descriptionField;
        
        private string displayNameField;
        
        private bool isManagedField;
        
        private bool isManagedFieldSpecified;
        
        private string webServerField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="time")]
        public System.DateTime AuthenticationCachingTime {
            get {
                return this.authenticationCachingTimeField;
            }
            set {
                this.authenticationCachingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AuthenticationCachingTimeSpecified {
            get {
                return this.authenticationCachingTimeFieldSpecified;
            }
            set {
                this.authenticationCachingTimeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CertificateTemplateName {
            get {
                return this.certificateTemplateNameField;
            }
            set {
                this.certificateTemplateNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Oid {
            get {
                return this.oidField;
            }
            set {
                this.oidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string CaUrl {
            get {
                return this.caUrlField;
            }
            set {
                this.caUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AttendedEnrollment {
            get {
                return this.attendedEnrollmentField;
            }
            set {
                this.attendedEnrollmentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AttendedEnrollmentSpecified {
            get {
                return this.attendedEnrollmentFieldSpecified;
            }
            set {
                this.attendedEnrollmentFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsManaged {
            get {
                return this.isManagedField;
            }
            set {
                this.isManagedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsManagedSpecified {
            get {
                return this.isManagedFieldSpecified;
            }
            set {
                this.isManagedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string WebServer {
            get {
                return this.webServerField;
            }
            set {
                this.webServerField = value;
            }
        }
        
        public override object Find(System.Collections.Generic.IEnumerable<MfaBase> iEnumerableList) {
            return iEnumerableList.Where( (x) => ((ActionDefinitionType)x).Name.Equals(this.Name)).FirstOrDefault();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfParameterInstances {
        
        private System.Collections.Generic.List<ParameterInstanceType> parameterInstanceField;
        
        public ArrayOfParameterInstances() {
            this.parameterInstanceField = new System.Collections.Generic.List<ParameterInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ParameterInstance", IsNullable=true)]
        public System.Collections.Generic.List<ParameterInstanceType> ParameterInstance {
            get {
                return this.parameterInstanceField;
            }
            set {
                this.parameterInstanceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfFactorInstance {
        
        private System.Collections.Generic.List<FactorInstanceType> factorInstanceField;
        
        public ArrayOfFactorInstance() {
            this.factorInstanceField = new System.Collections.Generic.List<FactorInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FactorInstance", IsNullable=true)]
        public System.Collections.Generic.List<FactorInstanceType> FactorInstance {
            get {
                return this.factorInstanceField;
            }
            set {
                this.factorInstanceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfFactorSet {
        
        private System.Collections.Generic.List<FactorSetType> factorSetField;
        
        public ArrayOfFactorSet() {
            this.factorSetField = new System.Collections.Generic.List<FactorSetType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FactorSet", IsNullable=true)]
        public System.Collections.Generic.List<FactorSetType> FactorSet {
            get {
                return this.factorSetField;
            }
            set {
                this.factorSetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfPolicyInstance {
        
        private System.Collections.Generic.List<PolicyInstanceType> policyInstanceField;
        
        public ArrayOfPolicyInstance() {
            this.policyInstanceField = new System.Collections.Generic.List<PolicyInstanceType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PolicyInstance")]
        public System.Collections.Generic.List<PolicyInstanceType> PolicyInstance {
            get {
                return this.policyInstanceField;
            }
            set {
                this.policyInstanceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfFactorDeclaration {
        
        private System.Collections.Generic.List<FactorDeclarationType> factorDeclarationField;
        
        public ArrayOfFactorDeclaration() {
            this.factorDeclarationField = new System.Collections.Generic.List<FactorDeclarationType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FactorDeclaration")]
        public System.Collections.Generic.List<FactorDeclarationType> FactorDeclaration {
            get {
                return this.factorDeclarationField;
            }
            set {
                this.factorDeclarationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfParameterDefinition {
        
        private System.Collections.Generic.List<ParameterDefinitionType> parameterDefinitionField;
        
        public ArrayOfParameterDefinition() {
            this.parameterDefinitionField = new System.Collections.Generic.List<ParameterDefinitionType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ParameterDefinition", IsNullable=true)]
        public System.Collections.Generic.List<ParameterDefinitionType> ParameterDefinition {
            get {
                return this.parameterDefinitionField;
            }
            set {
                this.parameterDefinitionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class ArrayOfFactorDefinition {
        
        private System.Collections.Generic.List<FactorDefinitionType> factorDefinitionField;
        
        public ArrayOfFactorDefinition() {
            this.factorDefinitionField = new System.Collections.Generic.List<FactorDefinitionType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FactorDefinition")]
        public System.Collections.Generic.List<FactorDefinitionType> FactorDefinition {
            get {
                return this.factorDefinitionField;
            }
            set {
                this.factorDefinitionField = value;
            }
        }
    }
}
