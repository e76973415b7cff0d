/*
 * Maps the formula aspect rules that a table rule node or rule set can hold: concept, entity
 * identifier, period, unit, explicit and typed dimension, and three occ rules. Each rule derives
 * from abstractaspecttype, so a mixed list keeps every rule's own type, and the dimension rules
 * also inherit the dimension QName. Expression-valued attributes and elements stay as raw strings
 * here and are not evaluated. A choice of child is held in an object Item whose runtime type tells
 * which child appeared; Item is null when no child appeared.
 */
using System.Xml;
using System.Xml.Serialization;

namespace XBRLTaxonomy.XML.xbrl_org_2008_formula;

// Aspect rules (formula:abstract.aspect substitution group) as they appear inside table rule nodes.

[XmlType(TypeName = "abstract.aspect.type", Namespace = "http://xbrl.org/2008/formula")]
public abstract partial class abstractaspecttype
{
}

[XmlType(TypeName = "abstract.dimension.aspect.type", Namespace = "http://xbrl.org/2008/formula")]
public abstract partial class abstractdimensionaspecttype : abstractaspecttype
{
    /// <summary>
    /// The prefix is resolved against the namespaces in scope on the rule element. For example,
    /// dimension="eg:Region" gives Region in the namespace bound to eg.
    /// </summary>
    [XmlAttribute]
    public XmlQualifiedName dimension { get; set; }
}

/// <summary>
/// formula:concept: a formula:qname or a formula:qnameExpression.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectConcept : abstractaspecttype
{
    [XmlElement("qname", typeof(XmlQualifiedName))]
    [XmlElement("qnameExpression", typeof(string))]
    public object Item { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectEntityIdentifier : abstractaspecttype
{
    [XmlAttribute]
    public string value { get; set; }
}

/// <summary>
/// formula:period: formula:instant, formula:duration or formula:forever.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectPeriod : abstractaspecttype
{
    /// <summary>
    /// Item's type names the period kind. forever carries no data, so only its presence matters.
    /// </summary>
    [XmlElement("duration", typeof(aspectsAbstractaspectPeriodDuration))]
    [XmlElement("forever", typeof(aspectsAbstractaspectPeriodForever))]
    [XmlElement("instant", typeof(aspectsAbstractaspectPeriodInstant))]
    public object Item { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectPeriodDuration
{
    /// <summary>
    /// start and end are kept as the attribute text without parsing, and either is null when
    /// absent.
    /// </summary>
    [XmlAttribute]
    public string start { get; set; }

    [XmlAttribute]
    public string end { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectPeriodForever
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectPeriodInstant
{
    [XmlAttribute]
    public string value { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectUnit : abstractaspecttype
{
    /// <summary>
    /// Repeated formula:multiplyBy children are read straight into this array in document order,
    /// with no wrapper element.
    /// </summary>
    [XmlElement("multiplyBy")]
    public aspectsAbstractaspectUnitMultiplyBy[] multiplyBy { get; set; }

    [XmlElement("divideBy")]
    public aspectsAbstractaspectUnitDivideBy[] divideBy { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectUnitMultiplyBy
{
    [XmlAttribute]
    public string measure { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class aspectsAbstractaspectUnitDivideBy
{
    [XmlAttribute]
    public string measure { get; set; }
}

/// <summary>
/// formula:explicitDimension: formula:member or formula:omit.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class explicitDimension : abstractdimensionaspecttype
{
    /// <summary>
    /// Item is a qnamemodel for formula:member and an explicitDimensionOmit for formula:omit. Check
    /// the type before reading a member QName from it.
    /// </summary>
    [XmlElement("member", typeof(qnamemodel))]
    [XmlElement("omit", typeof(explicitDimensionOmit))]
    public object Item { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class explicitDimensionOmit
{
}

[XmlType(TypeName = "qname.model", Namespace = "http://xbrl.org/2008/formula")]
public partial class qnamemodel
{
    [XmlElement("qname", typeof(XmlQualifiedName))]
    [XmlElement("qnameExpression", typeof(string))]
    public object Item { get; set; }
}

/// <summary>
/// formula:typedDimension: formula:omit, formula:xpath (a string) or formula:value, which Item hands out
/// as the typed member element inside it.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class typedDimension : abstractdimensionaspecttype
{
    /// <summary>
    /// Holds what the serializer stored, including the typedDimensionValue wrapper that the getter
    /// hides.
    /// </summary>
    private object itemField;

    [XmlElement("omit", typeof(typedDimensionOmit))]
    [XmlElement("value", typeof(typedDimensionValue))]
    [XmlElement("xpath", typeof(string))]
    public object Item
    {
        // Unwraps formula:value: for example, <formula:value><eg:id>7</eg:id></formula:value>
        // gives the eg:id XmlElement. xpath and omit come back as stored, that is, as a string or
        // as a typedDimensionOmit.
        get => itemField is typedDimensionValue v ? v.Any : itemField;
        set => itemField = value;
    }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class typedDimensionOmit
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class typedDimensionValue
{
    /// <summary>
    /// The element inside formula:value, kept as an XmlElement together with its own attributes and
    /// children.
    /// </summary>
    [XmlAnyElement]
    public XmlElement Any { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class occEmpty : abstractaspecttype
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class occFragments : abstractaspecttype
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
public partial class occXpath : abstractaspecttype
{
}
