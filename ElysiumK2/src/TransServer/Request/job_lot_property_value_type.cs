namespace Elysium.K2.TransServer.Request
{
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("job_lot_property_value_type", Namespace="Elysium.K2")]
    public enum job_lot_property_value_type {
        number,
        text,
        password,
        textarea,
        radiobutton,
        boolean,
        file,
        pulldown,
        date,
        datetime,
        [System.Xml.Serialization.XmlEnumAttribute("subwindow")]
        subwindow,
    }
}
