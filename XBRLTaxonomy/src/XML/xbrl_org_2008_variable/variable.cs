/*
 * Maps the base formula resource and variable:parameter for XmlSerializer; the parameter's name,
 * select expression, required flag and as type come from unqualified attributes.
 */
using System.Xml;
using System.Xml.Serialization;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;

namespace XBRLTaxonomy.XML.xbrl_org_2008_variable;

/// <summary>
/// variable:resource.type, the base of the formula resources (parameters, filters).
/// </summary>
[XmlType(TypeName = "resource.type", Namespace = "http://xbrl.org/2008/variable")]
public partial class resourcetype : resourceType
{
}

/// <summary>
/// variable:parameter.
/// </summary>
[XmlType(TypeName = "parameter.type", Namespace = "http://xbrl.org/2008/variable")]
[XmlRoot("parameter", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
public partial class extendedParameter : resourcetype
{
    [XmlAttribute]
    public XmlQualifiedName name { get; set; }

    [XmlAttribute]
    public string select { get; set; }

    /// <summary>
    /// With DefaultValue(false) the serializer omits the attribute when it is false, and a missing
    /// attribute reads back as false.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool required { get; set; }

    [XmlAttribute]
    public XmlQualifiedName @as { get; set; }
}
