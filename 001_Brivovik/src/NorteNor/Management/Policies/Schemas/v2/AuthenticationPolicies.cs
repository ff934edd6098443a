using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace NorteNor.Management.Policies.Schemas.v2
{

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.nortenor.com/2012/wg/authenticationpolicies:v2")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nortenor.com/2012/wg/authenticationpolicies:v2", IsNullable=false)]
public class AuthenticationPolicies 
{
    
    private AuthenticationRule logonPolicyAdminField;
    
    private AuthenticationRule logonPolicyUserField;
    
    private AuthenticationRule runtimePolicyAdminField;
    
    private AuthenticationRule runtimePolicyUserField;
    
    private AuthenticationRule recoveryPolicyField;
    
    private PolicyType[] policyField;



    /// <remarks/>
    public AuthenticationRule LogonPolicyAdmin {
        get {
            return this.logonPolicyAdminField;
        }
        set {
            this.logonPolicyAdminField = value;
        }
    }
    
    /// <remarks/>
    public AuthenticationRule LogonPolicyUser {
        get {
            return this.logonPolicyUserField;
        }
        set {
            this.logonPolicyUserField = value;
        }
    }
    
    /// <remarks/>
    public AuthenticationRule RuntimePolicyAdmin {
        get {
            return this.runtimePolicyAdminField;
        }
        set {
            this.runtimePolicyAdminField = value;
        }
    }
    
    /// <remarks/>
    public AuthenticationRule RuntimePolicyUser {
        get {
            return this.runtimePolicyUserField;
        }
        set {
            this.runtimePolicyUserField = value;
        }
    }
    
    /// <remarks/>
    public AuthenticationRule RecoveryPolicy {
        get {
            return this.recoveryPolicyField;
        }
        set {
            this.recoveryPolicyField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Policy")]
    public PolicyType[] Policy {
        get {
            return this.policyField;
        }
        set {
            this.policyField = value;
        }
    }


    internal IEnumerable<PolicyType> Policies 
    {
        get 
        {
            if (LogonPolicyAdmin != null)
            {
                LogonPolicyAdmin.Id = "LogonPolicyAdmin";
                yield return LogonPolicyAdmin;
            }
            if (LogonPolicyUser != null)
            {
                LogonPolicyUser.Id = "LogonPolicyUser";
                yield return LogonPolicyUser;
            }
            if (RuntimePolicyAdmin != null)
            {
                RuntimePolicyAdmin.Id = "RuntimePolicyAdmin";
                yield return RuntimePolicyAdmin;
            }
            if (RuntimePolicyUser != null)
            {
                RuntimePolicyUser.Id = "RuntimePolicyUser";
                yield return RuntimePolicyUser;
            }
            if (RecoveryPolicy != null)
            {
                RecoveryPolicy.Id = "RecoveryPolicy";
                yield return RecoveryPolicy;
            }
            if (Policy != null)            
            {
                foreach(var p in Policy )
                    yield return p;
            }
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/authenticationpolicies:v2")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(AuthenticationRule))]
public class PolicyType {
    
    private string nameField;
    
    private string typeField;
    
    private string dataField;
    
    private string[] policyItemsField;
    
    private PolicyMetadata metadataField;

    private string idField;

    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public string Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    public string Data {
        get {
            return this.dataField;
        }
        set {
            this.dataField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("PolicyItem", IsNullable=false)]
    public string[] PolicyItems {
        get {
            return this.policyItemsField;
        }
        set {
            this.policyItemsField = value;
        }
    }
    
    /// <remarks/>
    public PolicyMetadata Metadata {
        get {
            return this.metadataField;
        }
        set {
            this.metadataField = value;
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
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/authenticationpolicies:v2")]
public class PolicyMetadata {
    
    private XmlElement[] anyField;

    /// <remarks/>
    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public XmlElement[] Any {
        get {
            return this.anyField;
        }
        set {
            this.anyField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/authenticationpolicies:v2")]
public class AuthenticationRule : PolicyType {
}

}
