/*
 * Maps the generic link and arc (gen:link and gen:arc) and the extended-link base whose xlink:role
 * every link class shares.
 */
using System.Xml.Serialization;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;

namespace XBRLTaxonomy.XML.xbrl_org_2008_generic;

/// <summary>
/// Extended link (xl:extendedType): the base of gen:link and of the link:*Link elements.
/// </summary>
[XmlType(Namespace = "http://www.xbrl.org/2003/XLink")]
public partial class extendedType
{
    /// <summary>
    /// The link's extended link role, read only as a prefixed xlink:role; it is null when absent.
    /// </summary>
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
    public string role { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/generic")]
[XmlRoot("link", Namespace = "http://xbrl.org/2008/generic", IsNullable = false)]
public partial class link : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/generic")]
[XmlRoot("arc", Namespace = "http://xbrl.org/2008/generic", IsNullable = false)]
public partial class arc : arcType
{
}
