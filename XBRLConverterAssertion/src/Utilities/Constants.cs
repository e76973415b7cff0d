/*
 * Holds the namespace URIs, arcrole and role URIs, XML prefixes and format strings that the
 * assertion code compares against or builds names from. The class is static and every member is a
 * compile-time constant, so nothing is created and no state changes. Several values appear twice
 * under different names, such as the instance, linkbase, XLink, schema, schema-instance and
 * dimension namespaces.
 */
using System.Text.Json;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
namespace XBRLConverter.Assertion.Utilities;

/// <summary>
/// Because these are const fields, C# copies each value into every assembly that uses it, so a
/// changed value only takes effect in callers that are rebuilt.
/// </summary>
public static class Constants
{
    // Namespaces
    public const string XBRLI = "http://www.xbrl.org/2003/instance";
    public const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
    public const string LINK = "http://www.xbrl.org/2003/linkbase";
    public const string XLINK = "http://www.w3.org/1999/xlink";
    public const string XL = "http://www.xbrl.org/2003/XLink";
    public const string XS = "http://www.w3.org/2001/XMLSchema";
    public const string XBRLDI = "http://xbrl.org/2006/xbrldi";
    public const string XBRLDT = "http://xbrl.org/2005/xbrldt";
    public const string FORMULA = "http://xbrl.org/2008/formula";

    // Arcrole
    public const string XBRLArcroleDomainMember = "http://xbrl.org/int/dim/arcrole/domain-member";

    public const string XBRLArcroleHypercubeDimension =
        "http://xbrl.org/int/dim/arcrole/hypercube-dimension";

    public const string XBRLArcroleDimensionDomain =
        "http://xbrl.org/int/dim/arcrole/dimension-domain";

    public const string XBRLArcroleDimensionDefault =
        "http://xbrl.org/int/dim/arcrole/dimension-default";

    /// <summary>
    /// The two hypercube arcroles end in "all" and "notAll"; since one value is not a prefix of the
    /// other, a plain equality test is enough to tell them apart.
    /// </summary>
    public const string XBRLArcroleHypercubeAll = "http://xbrl.org/int/dim/arcrole/all";
    public const string XBRLArcroleHypercubeNotAll = "http://xbrl.org/int/dim/arcrole/notAll";

    // Roles
    public const string XBRLRoleLabel = "http://www.xbrl.org/2003/role/label";

    /// <summary>
    /// The documentation role sits beside the standard label role under the same 2003 role base, so
    /// code that sorts labels by role needs the full string.
    /// </summary>
    public const string XBRLRoleLabelDocumentation =
        "http://www.xbrl.org/2003/role/documentation";

    public const string XBRLInstanceLinkbaseArcrole =
        "http://www.w3.org/1999/xlink/properties/linkbase";

    public const string XBRLSummationItemArcrole =
        "http://www.xbrl.org/2003/arcrole/summation-item";

    public const string DEFINITIONEssenceAliasArcrole =
        "http://www.xbrl.org/2003/arcrole/essence-alias";

    public const string DEFINITIONGeneralSpecialArcrole =
        "http://www.xbrl.org/2003/arcrole/general-special";

    public const string DEFINITIONSimilarTuplesArcrole =
        "http://www.xbrl.org/2003/arcrole/similar-tuples";

    public const string DEFINITIONRequiresElementArcrole =
        "http://www.xbrl.org/2003/arcrole/requires-element";

    public const string PRESENTATIONParentChildArcrole =
        "http://www.xbrl.org/2003/arcrole/parent-child";

    public const string PRESENTATIONChildParentArcrole =
        "http://www.xbrl.org/2003/arcrole/child-parent";

    public const string DIMENSIONALAggregatorContributorArcrole =
        "http://xbrl.org/int/dim/arcrole/aggregator-contributor";

    /// <summary>
    /// The formula-family arcroles carry their year in the path (2008, 2010 or 2016), so the exact
    /// string, year included, must match what the linkbase declares.
    /// </summary>
    public const string ElementLabelArcrole = "http://xbrl.org/arcrole/2008/element-label";

    public const string AssertionSatisfiedSeverityArcrole =
        "http://xbrl.org/arcrole/2016/assertion-satisfied-severity";

    public const string AssertionUnsatisfiedSeverityArcrole =
        "http://xbrl.org/arcrole/2016/assertion-unsatisfied-severity";

    public const string VariableSetArcrole = "http://xbrl.org/arcrole/2008/variable-set";

    public const string VariableSetPreconditionArcrole =
        "http://xbrl.org/arcrole/2008/variable-set-precondition";

    public const string AssertionSatisfiedMessageArcrole =
        "http://xbrl.org/arcrole/2010/assertion-satisfied-message";

    public const string AssertionUnsatisfiedMessageArcrole =
        "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message";

    public const string VariableFilterArcrole = "http://xbrl.org/arcrole/2008/variable-filter";

    public const string VariableSetFilterArcrole =
        "http://xbrl.org/arcrole/2008/variable-set-filter";

    public const string ConceptLabelArcrole =
        "http://www.xbrl.org/2003/arcrole/concept-label";

    public const string BooleanFilterArcrole = "http://xbrl.org/arcrole/2008/boolean-filter";

    public const string FactFootnoteArcrole =
        "http://www.xbrl.org/2003/arcrole/fact-footnote";

    public const string ConceptReferenceArcrole =
        "http://www.xbrl.org/2003/arcrole/concept-reference";

    public const string ConsistencyAssertionParameterArcrole =
        "http://xbrl.org/arcrole/2008/consistency-assertion-parameter";

    public const string ConsistencyAssertionFormulaArcrole =
        "http://xbrl.org/arcrole/2008/consistency-assertion-formula";

    // Other
    public const string XMLSchemaUrl = "http://www.w3.org/2001/XMLSchema";
    /// <summary>
    /// The same value as LINK, paired here with the prefix "link" for building or reading qualified
    /// names.
    /// </summary>
    public const string XBRLLinkbaseUrl = "http://www.xbrl.org/2003/linkbase";
    public const string XBRLLinkbasePrefix = "link";

    /// <summary>
    /// The same value as XBRLI, paired with the prefix "xbrli".
    /// </summary>
    public const string XBRLInstanceUrl = "http://www.xbrl.org/2003/instance";
    public const string XBRLIPrefix = "xbrli";

    public const string XLINKPrefix = "xlink";
    public const string XLINKUri = "http://www.w3.org/1999/xlink";
    public const string XBRLDTPrefix = "xbrldt";

    /// <summary>
    /// The same value as XBRLDT; the XBRLDI pair below likewise repeats XBRLDI.
    /// </summary>
    public const string XBRLDTUri = "http://xbrl.org/2005/xbrldt";
    public const string XBRLDIPrefix = "xbrldi";

    public const string XBRLDIUri = "http://xbrl.org/2006/xbrldi";
    /// <summary>
    /// This is an attribute name, not a URI, unlike most neighbouring constants.
    /// </summary>
    public const string TARGETNamespace = "targetNamespace";
    /// <summary>
    /// Being internal, this constant is visible only inside this assembly.
    /// </summary>
    internal const string TargetLinkbaseUri = "http://www.xbrl.org/2003/role";

    public const string XSIUri = "http://www.w3.org/2001/XMLSchema-instance";
    public const string XMLNS = "xmlns";
    /// <summary>
    /// Used with string.Format, IDFormat("ifrs", "Assets") gives "ifrs_Assets".
    /// </summary>
    public const string IDFormat = "{0}_{1}";
    /// <summary>
    /// Used with string.Format, NAMEFormat("ifrs", "Assets") gives the prefixed name "ifrs:Assets".
    /// </summary>
    public const string NAMEFormat = "{0}:{1}";
    public const string ID = "id";
}
