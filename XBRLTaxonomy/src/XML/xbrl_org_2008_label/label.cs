/*
 * Deserializes a generic label resource; the serializer collects any attribute that has no mapped
 * property, xml:lang among them, into AnyAttr.
 */
using System.Xml;
using System.Xml.Serialization;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;

namespace XBRLTaxonomy.XML.xbrl_org_2008_label;

/// <summary>
/// Generic label (label:label); xml:lang arrives in AnyAttr.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/label")]
[XmlRoot("label", Namespace = "http://xbrl.org/2008/label", IsNullable = false)]
public partial class label : resourceType
{
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}
