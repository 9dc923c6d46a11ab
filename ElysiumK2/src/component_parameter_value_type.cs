using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute("component_parameter_value_type", Namespace="Elysium.K2")]
public enum component_parameter_value_type {
    number,
    text,
    password,
    textarea,
    radiobutton,
    boolean,
    bitflag,
    file,
    user,
    combobox,
    pulldown,
    ftp_out,
    cifs_out,
    ftp_param,
    cifs_param,
    [System.Xml.Serialization.XmlEnumAttribute("*")]
    Item,
}
