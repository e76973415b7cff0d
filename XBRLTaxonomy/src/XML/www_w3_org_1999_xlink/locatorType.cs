using System.Xml.Serialization;

namespace XBRLTaxonomy.XML.www_w3_org_1999_xlink;

/// <summary>
/// XLink locator: points with href at an element elsewhere and is reached by arcs through label.
/// </summary>
[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
public partial class locatorType
{
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string href { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string label { get; set; }
}

[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
public enum typeType
{
    simple,
    extended,
    title,
    resource,
    locator,
    arc,
}
