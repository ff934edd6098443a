namespace PolicyCompiler {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ArrayOfActionDefinition {
        
        private System.Collections.Generic.List<ActionDefinitionType> actionDefinitionField;
        
        public ArrayOfActionDefinition() {
            this.actionDefinitionField = new System.Collections.Generic.List<ActionDefinitionType>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ActionDefinition")]
        public System.Collections.Generic.List<ActionDefinitionType> ActionDefinition {
            get {
                return this.actionDefinitionField;
            }
            set {
                this.actionDefinitionField = value;
            }
        }
    }
}
