/*
 * XmlSerializer mapping types, one class per XSD element kind that is read. Where XSD allows a
 * choice, the property is object or object[] and one XmlElement attribute per allowed element
 * tells the serializer which class to create; for facet lists a parallel enum array records which
 * element each entry came from. XBRL attributes on element declarations are namespace-qualified,
 * so same-named attributes of different specifications map to separate properties.
 */
using System.Xml;
using System.Xml.Serialization;

namespace XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema;

// The part of XML Schema the taxonomy loader reads: imports, appinfo (linkbaseRef, roleType), and the
// top-level element declarations with their XBRL attributes and simple-type facets.

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
[XmlRoot("schema", Namespace = "http://www.w3.org/2001/XMLSchema", IsNullable = false)]
public partial class schema
{
    /// <summary>
    /// Imports and includes in document order, told apart only by runtime type: each entry is an
    /// import or an include instance.
    /// </summary>
    [XmlElement("import", typeof(import))]
    [XmlElement("include", typeof(include))]
    public object[] Items { get; set; }

    [XmlElement("annotation")]
    public annotation[] annotation { get; set; }

    [XmlElement("element")]
    public topLevelElement[] element { get; set; }

    [XmlAttribute(DataType = "anyURI")]
    public string targetNamespace { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class import
{
    [XmlAttribute(DataType = "anyURI")]
    public string schemaLocation { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class include
{
    [XmlAttribute(DataType = "anyURI")]
    public string schemaLocation { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class annotation
{
    /// <summary>
    /// Mixed appinfo and documentation children in document order; callers test each entry's type.
    /// </summary>
    [XmlElement("appinfo", typeof(appinfo))]
    [XmlElement("documentation", typeof(documentation))]
    public object[] Items { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class appinfo
{
    /// <summary>
    /// XmlText together with XmlAnyElement keeps the raw content, text nodes and any child
    /// elements, unparsed and in document order.
    /// </summary>
    [XmlText]
    [XmlAnyElement]
    public XmlNode[] Any { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class documentation
{
    [XmlText]
    [XmlAnyElement]
    public XmlNode[] Any { get; set; }
}

/// <summary>
/// A top-level xs:element with the XBRL attributes (xbrli:periodType, xbrldt:typedDomainRef, the
/// extensible-enumeration domain/linkrole of 1.0 and 2.0).
/// </summary>
[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class topLevelElement
{
    public annotation annotation { get; set; }

    /// <summary>
    /// Inline type of the declaration, a localComplexType or a localSimpleType chosen by element
    /// name; it stays null when the declaration has none.
    /// </summary>
    [XmlElement("complexType", typeof(localComplexType))]
    [XmlElement("simpleType", typeof(localSimpleType))]
    public object Item { get; set; }

    [XmlAttribute(DataType = "NCName")]
    public string name { get; set; }

    [XmlAttribute(DataType = "ID")]
    public string id { get; set; }

    [XmlAttribute]
    public XmlQualifiedName type { get; set; }

    [XmlAttribute]
    public XmlQualifiedName substitutionGroup { get; set; }

    /// <summary>
    /// DefaultValue(false) makes the serializer omit the attribute on output when false; an absent
    /// attribute reads as false.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool @abstract { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.xbrl.org/2003/instance")]
    public XbrlPeriodTypeEnum periodType { get; set; }

    /// <summary>
    /// Set through XmlSerializer's Specified convention when xbrli:periodType is present; without
    /// it an absent attribute looks the same as instant, the enum's zero value.
    /// </summary>
    [XmlIgnore]
    public bool periodTypeSpecified { get; set; }

    [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2005/xbrldt")]
    public string typedDomainRef { get; set; }

    /// <summary>
    /// Extensible enumerations 1.0 and 2.0 both use attributes named domain and linkrole; only the
    /// namespace tells them apart, hence the two property pairs.
    /// </summary>
    [XmlAttribute("domain", Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2014/extensible-enumerations")]
    public XmlQualifiedName enumDomain { get; set; }

    [XmlAttribute("linkrole", Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2014/extensible-enumerations", DataType = "anyURI")]
    public string enumLinkrole { get; set; }

    [XmlAttribute("domain", Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2020/extensible-enumerations-2.0")]
    public XmlQualifiedName enum2Domain { get; set; }

    [XmlAttribute("linkrole", Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://xbrl.org/2020/extensible-enumerations-2.0", DataType = "anyURI")]
    public string enum2Linkrole { get; set; }
}

/// <summary>
/// Member names are the literal attribute values, so any other text in xbrli:periodType makes
/// deserialization fail.
/// </summary>
[XmlType(Namespace = "http://www.xbrl.org/2003/instance")]
public enum XbrlPeriodTypeEnum
{
    instant,
    duration,
}

[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class localComplexType
{
    /// <summary>
    /// Items and ItemsElementName are parallel arrays: ItemsElementName[i] names the element that
    /// Items[i] was read from.
    /// </summary>
    [XmlElement("simpleContent", typeof(simpleContent))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items { get; set; }

    /// <summary>
    /// XmlIgnore keeps this array out of the XML; the serializer fills it through
    /// XmlChoiceIdentifier.
    /// </summary>
    [XmlElement("ItemsElementName")]
    [XmlIgnore]
    public ItemsChoiceType2[] ItemsElementName { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class simpleContent
{
    [XmlElement("restriction", typeof(restrictionType))]
    public object Item { get; set; }
}

[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class localSimpleType
{
    [XmlElement("restriction", typeof(restriction))]
    public object Item { get; set; }
}

/// <summary>
/// xs:restriction inside simpleContent; facets in Items, their element names in ItemsElementName.
/// </summary>
[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class restrictionType
{
    /// <summary>
    /// Every facet maps to the same facet class, so its kind is known only from the
    /// ItemsElementName entry at the same index; for example an enumeration facet with value "A"
    /// pairs with ItemsChoiceType1.enumeration. A nested simpleType yields a localSimpleType
    /// instead.
    /// </summary>
    [XmlElement("enumeration", typeof(facet))]
    [XmlElement("fractionDigits", typeof(facet))]
    [XmlElement("length", typeof(facet))]
    [XmlElement("maxExclusive", typeof(facet))]
    [XmlElement("maxInclusive", typeof(facet))]
    [XmlElement("maxLength", typeof(facet))]
    [XmlElement("minExclusive", typeof(facet))]
    [XmlElement("minInclusive", typeof(facet))]
    [XmlElement("minLength", typeof(facet))]
    [XmlElement("pattern", typeof(facet))]
    [XmlElement("simpleType", typeof(localSimpleType))]
    [XmlElement("totalDigits", typeof(facet))]
    [XmlElement("whiteSpace", typeof(facet))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items { get; set; }

    [XmlElement("ItemsElementName")]
    [XmlIgnore]
    public ItemsChoiceType1[] ItemsElementName { get; set; }

    /// <summary>
    /// Base type QName, with its prefix resolved against the namespaces in scope.
    /// </summary>
    [XmlAttribute("base")]
    public XmlQualifiedName @base { get; set; }
}

/// <summary>
/// xs:restriction inside simpleType.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class restriction : restrictionType
{
}

[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
public partial class facet
{
    /// <summary>
    /// The facet value is kept as text; a numeric facet such as maxLength stays a string like "10"
    /// and is not parsed here.
    /// </summary>
    [XmlAttribute]
    public string value { get; set; }
}

/// <summary>
/// Member names must equal the XmlElement names of restrictionType.Items for the choice mapping;
/// IncludeInSchema = false keeps this enum out of any generated schema.
/// </summary>
[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema", IncludeInSchema = false)]
public enum ItemsChoiceType1
{
    enumeration,
    fractionDigits,
    length,
    maxExclusive,
    maxInclusive,
    maxLength,
    minExclusive,
    minInclusive,
    minLength,
    pattern,
    simpleType,
    totalDigits,
    whiteSpace,
}

[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema", IncludeInSchema = false)]
public enum ItemsChoiceType2
{
    simpleContent,
}
