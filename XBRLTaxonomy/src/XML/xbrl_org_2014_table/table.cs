/*
 * Maps the Table Linkbase elements: the table resource, rule nodes with their formula aspect rules
 * and rule sets, the arcs that join tables, breakdowns and definition nodes, and enums for axes,
 * orders and relationship navigation. Formula aspect types are brought in under the alias F with
 * the formula namespace on each element, while ruleSet stays in the table namespace. The table and
 * the arcs inherit their XLink mappings.
 */
using System.Xml.Serialization;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;
using F = XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.XML.xbrl_org_2014_table;

[XmlType(TypeName = "table.type", Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("table", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class tabletype : resourceType
{
}

/// <summary>
/// table:ruleNode: aspect rules of its own (Items: formula aspects) and named rule sets (table:ruleSet).
/// </summary>
[XmlType(TypeName = "ruleNode.type", Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("ruleNode", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class RuleNodeType : closedDefinitionNodetype
{
    /// <summary>
    /// A single mixed list in document order, where each element name selects its type. For
    /// example, &lt;formula:concept/&gt;&lt;table:ruleSet tag="a"/&gt; gives
    /// [aspectsAbstractaspectConcept, ruleSettype]. The list is object[] because ruleSettype does
    /// not derive from abstractaspecttype.
    /// </summary>
    [XmlElement("concept", typeof(F.aspectsAbstractaspectConcept), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("entityIdentifier", typeof(F.aspectsAbstractaspectEntityIdentifier), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("explicitDimension", typeof(F.explicitDimension), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occEmpty", typeof(F.occEmpty), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occFragments", typeof(F.occFragments), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occXpath", typeof(F.occXpath), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("period", typeof(F.aspectsAbstractaspectPeriod), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("typedDimension", typeof(F.typedDimension), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("unit", typeof(F.aspectsAbstractaspectUnit), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("ruleSet", typeof(ruleSettype))]
    public object[] Items { get; set; }

    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool @abstract { get; set; }

    /// <summary>
    /// Reads as false when absent; DefaultValue only keeps false from being written.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool merge { get; set; }
}

[XmlType(TypeName = "ruleSet.type", Namespace = "http://xbrl.org/2014/table")]
public partial class ruleSettype
{
    /// <summary>
    /// Holds the same aspect elements as a rule node except ruleSet, so the array can be typed to
    /// the common aspect base.
    /// </summary>
    [XmlElement("concept", typeof(F.aspectsAbstractaspectConcept), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("entityIdentifier", typeof(F.aspectsAbstractaspectEntityIdentifier), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("explicitDimension", typeof(F.explicitDimension), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occEmpty", typeof(F.occEmpty), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occFragments", typeof(F.occFragments), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("occXpath", typeof(F.occXpath), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("period", typeof(F.aspectsAbstractaspectPeriod), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("typedDimension", typeof(F.typedDimension), Namespace = "http://xbrl.org/2008/formula")]
    [XmlElement("unit", typeof(F.aspectsAbstractaspectUnit), Namespace = "http://xbrl.org/2008/formula")]
    public F.abstractaspecttype[] Items { get; set; }

    /// <summary>
    /// An unprefixed name for the rule set, which is null when absent.
    /// </summary>
    [XmlAttribute(DataType = "NCName")]
    public string tag { get; set; }
}

[XmlType(TypeName = "relationshipNode.type", Namespace = "http://xbrl.org/2014/table")]
public abstract partial class RelationshipNodeType : closedDefinitionNodetype
{
}

[XmlType(TypeName = "simpleAspectSpec.type", Namespace = "http://xbrl.org/2014/table")]
public partial class simpleAspectSpectype
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("tableBreakdownArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class tableBreakdownArc : arcType
{
    /// <summary>
    /// There is no DefaultValue or Specified flag, so a missing axis reads as x, exactly like
    /// axis="x", and axis is always written.
    /// </summary>
    [XmlAttribute]
    public axistype axis { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("breakdownTreeArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class breakdownTreeArc : arcType
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("definitionNodeSubtreeArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class definitionNodeSubtreeArc : arcType
{
}

[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
[XmlRoot("aspectNodeFilterArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
public partial class aspectNodeFilterArc : arcType
{
    /// <summary>
    /// Reads as false when absent; only complement="true" or "1" sets it.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool complement { get; set; }
}

/// <summary>
/// The XML values x, y and z map to the members with the same names, and any other text makes
/// reading throw.
/// </summary>
[XmlType(TypeName = "axis.type", Namespace = "http://xbrl.org/2014/table")]
public enum axistype
{
    x,
    y,
    z,
}

/// <summary>
/// XmlEnum maps the hyphenated XML text, for example "children-first" to childrenfirst. parentfirst
/// is declared first, so it has the value 0.
/// </summary>
[XmlType(TypeName = "parentChildOrder.type", Namespace = "http://xbrl.org/2014/table")]
public enum parentChildOrdertype
{
    [XmlEnum("parent-first")]
    parentfirst,
    [XmlEnum("children-first")]
    childrenfirst,
}

/// <summary>
/// IncludeInSchema = false keeps this enum out of schemas exported from these classes.
/// </summary>
[XmlType(Namespace = "http://xbrl.org/2014/table", IncludeInSchema = false)]
public enum AspectItemChoiceType
{
    conceptAspect,
    dimensionAspect,
    entityIdentifierAspect,
    periodAspect,
    unitAspect,
}

[XmlType(Namespace = "http://xbrl.org/2014/table", IncludeInSchema = false)]
public enum LinkroleItemChoiceType
{
    linkrole,
    linkroleExpression,
}

[XmlType(Namespace = "http://xbrl.org/2014/table", IncludeInSchema = false)]
public enum ArcroleItemChoiceType
{
    arcrole,
    arcroleExpression,
}

[XmlType(Namespace = "http://xbrl.org/2014/table", IncludeInSchema = false)]
public enum GenerationsItemChoiceType
{
    generations,
    generationsExpression,
}

/// <summary>
/// Includes the sibling axes that the dimension version lacks; for example,
/// "sibling-or-descendant-or-self" reads as siblingordescendantorself.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
public enum ConceptRelationshipFormulaAxisType
{
    descendant,
    [XmlEnum("descendant-or-self")]
    descendantorself,
    child,
    [XmlEnum("child-or-self")]
    childorself,
    sibling,
    [XmlEnum("sibling-or-self")]
    siblingorself,
    [XmlEnum("sibling-or-descendant")]
    siblingordescendant,
    [XmlEnum("sibling-or-descendant-or-self")]
    siblingordescendantorself,
}

/// <summary>
/// Only the four descendant and child axes are defined, so reading a sibling axis into this enum
/// throws.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
public enum DimensionRelationshipFormulaAxisType
{
    descendant,
    [XmlEnum("descendant-or-self")]
    descendantorself,
    child,
    [XmlEnum("child-or-self")]
    childorself,
}
