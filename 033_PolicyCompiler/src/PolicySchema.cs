using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.CodeDom.Compiler;

namespace PolicyCompiler
{
    [GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [Serializable()]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum ParameterType {
        
        TEXT,
        
        NUMERIC,
        
        BOOL,
        
        LEVEL3,
        
        NAME,
    }
    
    [GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [Serializable()]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum UiSettingType {
        
        Yes,
        
        No,
        
        Optional,
    }
    
    [GeneratedCodeAttribute("Xsd2Code", "3.4.0.35034")]
    [Serializable()]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum FactorTypes {
        
        Undefined,
        
        INTERNAL,
        
        SECURE,
        
        TRUSTED,
        
        TRUSTED_CERT,
        
        SOFT,
        
        OPEN,
    }
}
