using System.Xml.Serialization;

namespace Elysium.K2.TransServer.Request
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  [System.Xml.Serialization.XmlRootAttribute(Namespace = "Elysium.K2", IsNullable = false)]
  public class job_lot_register_request
  {

    private job_lot_register_requestJob_lot_template job_lot_templateField;

    private job_lot_register_requestJob_lot job_lotField;

    private job_lot_register_requestJob_lot_property[] job_lot_propertiesField;

    private job_lot_register_requestPermission[] job_lot_permissionsField;

    public job_lot_register_requestJob_lot_template job_lot_template
    {
      get
      {
        return this.job_lot_templateField;
      }
      set
      {
        this.job_lot_templateField = value;
      }
    }

    public job_lot_register_requestJob_lot job_lot
    {
      get
      {
        return this.job_lotField;
      }
      set
      {
        this.job_lotField = value;
      }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute("job_lot_property", IsNullable = false)]
    public job_lot_register_requestJob_lot_property[] job_lot_properties
    {
      get
      {
        return this.job_lot_propertiesField;
      }
      set
      {
        this.job_lot_propertiesField = value;
      }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute("permission", IsNullable = false)]
    public job_lot_register_requestPermission[] job_lot_permissions
    {
      get
      {
        return this.job_lot_permissionsField;
      }
      set
      {
        this.job_lot_permissionsField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  public class job_lot_register_requestJob_lot_template
  {

    private int idField;

    private bool idFieldSpecified;

    public int id
    {
      get
      {
        return this.idField;
      }
      set
      {
        this.idField = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool idSpecified
    {
      get
      {
        return this.idFieldSpecified;
      }
      set
      {
        this.idFieldSpecified = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  public class job_lot_register_requestJob_lot
  {

    private string nameField;

    private string unique_aliasField;

    public string name
    {
      get
      {
        return this.nameField;
      }
      set
      {
        this.nameField = value;
      }
    }

    public string unique_alias
    {
      get
      {
        return this.unique_aliasField;
      }
      set
      {
        this.unique_aliasField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  public class job_lot_register_requestJob_lot_property
  {

    private string key_nameField;

    private job_lot_property_value_type value_typeField;

    private bool value_typeFieldSpecified;

    private string valueField;

    public string key_name
    {
      get
      {
        return this.key_nameField;
      }
      set
      {
        this.key_nameField = value;
      }
    }

    public job_lot_property_value_type value_type
    {
      get
      {
        return this.value_typeField;
      }
      set
      {
        this.value_typeField = value;
      }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool value_typeSpecified
    {
      get
      {
        return this.value_typeFieldSpecified;
      }
      set
      {
        this.value_typeFieldSpecified = value;
      }
    }

    public string value
    {
      get
      {
        return this.valueField;
      }
      set
      {
        this.valueField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  public class job_lot_register_requestPermission
  {

    private int permission_codeField;

    private string[] login_nameField;

    private int[] group_idField;

    private string[] group_internal_nameField;

    public int permission_code
    {
      get
      {
        return this.permission_codeField;
      }
      set
      {
        this.permission_codeField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("login_name")]
    public string[] login_name
    {
      get
      {
        return this.login_nameField;
      }
      set
      {
        this.login_nameField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("group_id")]
    public int[] group_id
    {
      get
      {
        return this.group_idField;
      }
      set
      {
        this.group_idField = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute("group_internal_name")]
    public string[] group_internal_name
    {
      get
      {
        return this.group_internal_nameField;
      }
      set
      {
        this.group_internal_nameField = value;
      }
    }
  }
}
