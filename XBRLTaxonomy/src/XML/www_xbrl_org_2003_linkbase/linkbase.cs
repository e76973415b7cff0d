/*
 * Maps the XBRL 2.1 linkbase elements, each with its own XmlRoot so that a serializer can read one
 * element at a time: the five extended links, link:loc, the five arcs, and the label and reference
 * resources. Most classes add nothing to their XLink bases. The exceptions are presentationArc's
 * preferred label, definitionArc's dimension attributes, and the attribute catch-alls on
 * referenceArc and label. If an element's name or namespace differs from its XmlRoot,
 * deserialising it throws.
 */
using System.Xml;
using System.Xml.Serialization;
using XBRLTaxonomy.XML.www_w3_org_1999_xlink;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;
using XBRLTaxonomy.XML.xbrl_org_2008_generic;

namespace XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

// link:linkbase: the loader reads its children one by one, so it maps no content.
[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("linkbase", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class linkbase
{
    /// <summary>
    /// This is the only member, so deserialising a whole linkbase yields just this unprefixed id.
    /// </summary>
    [XmlAttribute(DataType = "ID")]
    public string id { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("presentationLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class presentationLink : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("definitionLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class definitionLink : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("calculationLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class calculationLink : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("labelLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class labelLink : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("referenceLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class referenceLink : extendedType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("loc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class loc : locatorType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("presentationArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class presentationArc : arcType
{
    /// <summary>
    /// This is an unprefixed attribute, and it is null when absent.
    /// </summary>
    [XmlAttribute(DataType = "anyURI")]
    public string preferredLabel { get; set; }
}

/// <summary>
/// Definition arc with the XBRL Dimensions attributes and their defaults (closed false, usable true).
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("definitionArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class definitionArc : arcType
{
    /// <summary>
    /// This is read only when it is prefixed into the XBRL Dimensions namespace, and it is null
    /// when absent.
    /// </summary>
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2005/xbrldt", DataType = "anyURI")]
    public string targetRole { get; set; }

    /// <summary>
    /// When absent this reads as false, the bool default. xbrldt:closed="true" or "1" reads as
    /// true, and any other text makes deserialisation throw.
    /// </summary>
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2005/xbrldt")]
    [System.ComponentModel.DefaultValue(false)]
    public bool closed { get; set; }

    /// <summary>
    /// The initializer keeps true when the attribute is absent, because DefaultValue(true) only
    /// stops the serializer from writing usable="true"; usable="false" turns it off.
    /// </summary>
    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2005/xbrldt")]
    [System.ComponentModel.DefaultValue(true)]
    public bool usable { get; set; } = true;
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("calculationArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class calculationArc : arcType
{
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("labelArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class labelArc : arcType
{
}

/// <summary>
/// Reference arc; Attributes holds every attribute by local name when the arc is built from the CBR
/// reference index, AnyAttr the extra attributes of an arc read from a linkbase.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("referenceArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class referenceArc : arcType
{
    /// <summary>
    /// The serializer never reads or writes this, so it stays null for an arc read from a linkbase.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, string> Attributes { get; set; }

    /// <summary>
    /// Collects every attribute that no arcType member maps, for example an attribute in a custom
    /// namespace.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// link:label; xml:lang arrives in AnyAttr.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("label", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class label : resourceType
{
    /// <summary>
    /// Catches every attribute other than id, xlink:role and xlink:label. The language therefore
    /// has to be picked out by local name lang in the XML namespace.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
[XmlRoot("reference", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
public partial class reference : resourceType
{
}
