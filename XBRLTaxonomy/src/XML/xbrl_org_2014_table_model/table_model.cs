using System.Xml;
using System.Xml.Serialization;

namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model;

[XmlType(TypeName = "label.type", Namespace = "http://xbrl.org/2014/table/model")]
public partial class labeltype
{
    [XmlAttribute("role", DataType = "anyURI")]
    public string Role { get; set; }

    [XmlAttribute]
    public labelSourcetype source { get; set; }

    [XmlText]
    public string Value { get; set; }
}

/// <summary>
/// Same numeric order as Taxonomy.Table.LabelSourceEnum, which is cast to it.
/// </summary>
[XmlType(TypeName = "labelSource.type", Namespace = "http://xbrl.org/2014/table/model")]
public enum labelSourcetype
{
    processor,
}

/// <summary>
/// The value of a constraint: the aspect value as nodes (a QName text, period or unit elements, a typed member).
/// </summary>
[XmlType(TypeName = "value.type", Namespace = "http://xbrl.org/2014/table/model")]
public partial class valuetype
{
    [XmlText]
    [XmlAnyElement]
    public XmlNode[] Any { get; set; }
}
