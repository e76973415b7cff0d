/*
 * Maps the XLink base types that the linkbase, generic and table classes derive from. resourceType
 * reads a resource's id, xlink:role, xlink:label and content, and arcType reads an arc's
 * xlink:arcrole, from, to, title and order.
 */
using System.Xml;
using System.Xml.Serialization;

namespace XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;

/// <summary>
/// xl:resourceType, the base of every XLink resource (labels, references, table and formula resources).
/// </summary>
[XmlType(Namespace = "http://www.xbrl.org/2003/XLink")]
public partial class resourceType
{
    /// <summary>
    /// Text and child elements are collected here together in document order, so both the text and
    /// any inline markup are kept as nodes.
    /// </summary>
    [XmlText]
    [XmlAnyElement]
    public XmlNode[] Any { get; set; }

    [XmlAttribute(DataType = "ID")]
    public string id { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string role { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string label { get; set; }
}

/// <summary>
/// xl:arcType, the base of every arc; order defaults to 1 as in XBRL 2.1.
/// </summary>
[XmlType(Namespace = "http://www.xbrl.org/2003/XLink")]
public partial class arcType
{
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string arcrole { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string from { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string to { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string title { get; set; }

    /// <summary>
    /// The initializer supplies 1 when the attribute is absent, because DefaultValue only stops the
    /// serializer from writing order="1"; order="2.5" reads as 2.5m.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(typeof(decimal), "1")]
    public decimal order { get; set; } = 1M;
}
