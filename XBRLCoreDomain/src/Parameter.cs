/*
 * Holds one taxonomy parameter: its name, XPath select expression, declared type, required flag
 * and qualified name. Value is set separately, and the constructor leaves it null.
 */
using System.Xml;
using XBRLCoreDomain.Storage;

namespace XBRLCoreDomain;

/// <summary>
/// Параметр таксономии (params-rend.xml)
/// </summary>
public record Parameter
{
    public Parameter()
    {
    }

    public Parameter(string name, string xpathExpression, bool isRequired, StorageXmlQualifiedName xmlEName, string asType)
    {
        Name = name;
        Select = xpathExpression;
        IsRequired = isRequired;
        XmlEName = xmlEName;
        Type = asType;
    }

    public string Name { get; set; }
    public string Value { get; set; }
    public string Select { get; set; }
    public string Type { get; set; }
    public bool IsRequired { get; set; }
    public StorageXmlQualifiedName XmlEName { get; set; }

    /// <summary>
    /// Excluded from Newtonsoft JSON, so only XmlEName is stored; the cast runs again on every
    /// read.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public XmlQualifiedName XQName => (XmlQualifiedName)XmlEName;
}
