using System.Linq;
using System.Xml.Serialization;

namespace NorteNor.Management.Policies.Schemas.v2
{

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.nortenor.com/2012/wg/settings:v2")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nortenor.com/2012/wg/settings:v2", IsNullable=false)]
public class WgClient_Data  {
    
    private string versionField;
    
    private GroupType[] itemsField;


    public WgClient_Data() {
        this.versionField = "1";
    }
    
    /// <remarks/>
    public string Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("Group", IsNullable=false)]
    public GroupType[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }

    internal GroupType[] Groups
    {
        get
        {
            //items need to be present to support deserialization/serialization of DP data without
            //explicit checking for null with root elements
            if (Items == null)
            {
                Items = new GroupType[]{CreatePolicyGroup(), CreateDomainGroup()};
                return Items;
            }

            //Items need to have Policies element or serialization will fail
            if (! Items.Any( g => g.Name.Equals("Policies") ))
            {
                Items = Items.Concat(new GroupType[] {CreatePolicyGroup()}).ToArray();
            }

            //Items need to have Domains element or serialization will fail
            if (! Items.Any( g => g.Name.Equals("Domains") ))
            {
                Items = Items.Concat(new GroupType[] {CreateDomainGroup()}).ToArray();
            }

            return Items; 
        }
    }


    private GroupType CreatePolicyGroup()
    {
        return new GroupType
        {
            Name = "Policies",
            Type = GROUP_TYPE.registry,
            Root = GROUP_ROOT.SOFTWARENorteNorPolicies,
            Attributes = HKEY_ENUM.HKEY_LOCAL_MACHINE,
            Replace = true,
            ReplaceSpecified = true,
            Item = new ItemType[0]
        };
    }


    private GroupType CreateDomainGroup()
    {
        return new GroupType
        {
            Name = "Domains",
            Type = GROUP_TYPE.registry,
            Root = GROUP_ROOT.SOFTWARENorteNorPolicies,
            Attributes = HKEY_ENUM.HKEY_LOCAL_MACHINE,
            Replace = true,
            ReplaceSpecified = true,
            Item = new ItemType[0]
        };
    }



}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/settings:v2")]
public class GroupType  {
    
    private string nameField;
    
    private GROUP_TYPE typeField;
    
    private GROUP_ROOT rootField;
    
    private HKEY_ENUM attributesField;
    
    private bool replaceField;
    
    private bool replaceFieldSpecified;

    private ItemType[] itemField;

    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public GROUP_TYPE Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    public GROUP_ROOT Root {
        get {
            return this.rootField;
        }
        set {
            this.rootField = value;
        }
    }
    
    /// <remarks/>
    public HKEY_ENUM Attributes {
        get {
            return this.attributesField;
        }
        set {
            this.attributesField = value;
        }
    }
    
    /// <remarks/>
    public bool Replace {
        get {
            return this.replaceField;
        }
        set {
            this.replaceField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReplaceSpecified {
        get {
            return this.replaceFieldSpecified;
        }
        set {
            this.replaceFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Item")]
    public ItemType[] Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/settings:v2")]
public class ItemType  {
    
    private string nameField;
    
    private string typeField;
    
    private string dataField;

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
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/definitions:v1")]
public enum GROUP_ROOT {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("SOFTWARE\\NorteNor\\Policies")]
    SOFTWARENorteNorPolicies,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/definitions:v1")]
public enum GROUP_TYPE {

    /// <remarks/>
    registry,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nortenor.com/2012/wg/definitions:v1")]
public enum HKEY_ENUM {

    /// <remarks/>
    HKEY_LOCAL_MACHINE,
}

}
