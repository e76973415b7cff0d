/*
 * String names of XBRL instance prefixes, namespaces, elements and attributes. Code that writes or
 * reads an instance document can use these so each name has one spelling.
 */
namespace XBRLCoreDomain.XbrlSchema;

public static class XbrlConstants
{
    public const string XBRLI_PREFIX = "xbrli";
    public const string XBRLDI_PREFIX = "xbrldi";
    public const string XMLNS = "xmlns";
    public const string XBRL = "xbrl";
    public const string LINK = "link";
    public const string XLINK = "xlink";

    public const string XBRLI_NAMESPACE = "http://www.xbrl.org/2003/instance";
    public const string XBRLDI_NAMESPACE = "http://xbrl.org/2006/xbrldi";
    public const string CBR_SCHEME = "http://www.cbr.ru";

    //context entities
    public const string SCHEMA_REF = "schemaRef";

    public const string CONTEXT = "context";
    public const string ENTITY = "entity";
    public const string IDENTIFIER = "identifier";
    public const string PERIOD = "period";
    /// <summary>
    /// INSTANT names a point-in-time period; START_DATE and END_DATE together bound a duration.
    /// </summary>
    public const string INSTANT = "instant";
    public const string START_DATE = "startDate";
    public const string END_DATE = "endDate";
    public const string SCENARIO = "scenario";
    /// <summary>
    /// Dimension members inside a scenario: explicit ones name a domain member, and typed ones
    /// carry a value.
    /// </summary>
    public const string EXPLICIT_MEMBER = "explicitMember";
    public const string TYPED_MEMBER = "typedMember";

    //unit entities
    public const string UNIT = "unit";

    public const string MEASURE = "measure";

    //other constants in use
    public const string ID = "id";

    public const string SCHEME = "scheme";
    public const string DIMENSION = "dimension";

    // XbrlValue attributes
    public const string CONTEXT_REF = "contextRef";

    public const string UNIT_REF = "unitRef";
    /// <summary>
    /// These are the two ways an XBRL fact states its numeric accuracy.
    /// </summary>
    public const string DECIMALS = "decimals";
    public const string PRECISION = "precision";

    //schemaRef type
    public const string TYPE = "type";

    /// <summary>
    /// SIMPLE is the xlink type value of a schemaRef, and HREF locates the schema.
    /// </summary>
    public const string SIMPLE = "simple";
    public const string HREF = "href";
}
