/*
 * Maps the dimension filters df:explicitDimension and df:typedDimension and the dimension and
 * member models they share. A dimension or member is named by a literal QName, a QName expression
 * or, for members only, a variable. The chosen child lands in an object Item whose runtime type
 * tells which child was present; for members an extra enum is also needed.
 */
using System.Xml;
using System.Xml.Serialization;
using XBRLTaxonomy.XML.xbrl_org_2008_variable;

namespace XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
[XmlRoot("explicitDimension", Namespace = "http://xbrl.org/2008/filter/dimension", IsNullable = false)]
public partial class explicitDimension : resourcetype
{
    public dimensionmodel dimension { get; set; }

    [XmlElement("member")]
    public membermodel[] member { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
[XmlRoot("typedDimension", Namespace = "http://xbrl.org/2008/filter/dimension", IsNullable = false)]
public partial class typedDimension : resourcetype
{
    public dimensionmodel dimension { get; set; }

    /// <summary>
    /// The test is kept as unevaluated text and is null when absent.
    /// </summary>
    [XmlAttribute]
    public string test { get; set; }
}

/// <summary>
/// df:dimension: a df:qname or a df:qnameExpression.
/// </summary>
[XmlType(TypeName = "dimension.model", Namespace = "http://xbrl.org/2008/filter/dimension")]
public partial class dimensionmodel
{
    [XmlElement("qname", typeof(XmlQualifiedName))]
    [XmlElement("qnameExpression", typeof(string))]
    public object Item { get; set; }
}

/// <summary>
/// df:member with its optional relationship navigation (linkrole, arcrole, axis).
/// </summary>
[XmlType(TypeName = "member.model", Namespace = "http://xbrl.org/2008/filter/dimension")]
public partial class membermodel
{
    /// <summary>
    /// qname and variable both produce an XmlQualifiedName, so only ItemElementName tells a literal
    /// member from a variable reference. Each ItemChoiceType name must match its element name.
    /// </summary>
    [XmlElement("qname", typeof(XmlQualifiedName))]
    [XmlElement("qnameExpression", typeof(string))]
    [XmlElement("variable", typeof(XmlQualifiedName))]
    [XmlChoiceIdentifier("ItemElementName")]
    public object Item { get; set; }

    [XmlIgnore]
    public ItemChoiceType ItemElementName { get; set; }

    [XmlElement(DataType = "anyURI")]
    public string linkrole { get; set; }

    [XmlElement(DataType = "anyURI")]
    public string arcrole { get; set; }

    public membermodelAxis axis { get; set; }

    /// <summary>
    /// The serializer sets this to true when df:axis is present. When it is false, axis still reads
    /// as childorself (the enum's first value) and is not written.
    /// </summary>
    [XmlIgnore]
    public bool axisSpecified { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
public enum membermodelAxis
{
    [XmlEnum("child-or-self")]
    childorself,
    child,
    [XmlEnum("descendant-or-self")]
    descendantorself,
    descendant,
}

[XmlType(Namespace = "http://xbrl.org/2008/filter/dimension", IncludeInSchema = false)]
public enum ItemChoiceType
{
    qname,
    qnameExpression,
    variable,
}
