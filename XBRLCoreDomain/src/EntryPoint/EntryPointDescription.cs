/*
 * Holds one entry point's type codes, their Russian texts and the path to its schema.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace XBRLCoreDomain.EntryPoint;

/// <summary>
/// XML serialization names this type's element "EntryPoint".
/// </summary>
[XmlType("EntryPoint")]
public record EntryPointDescription
{
    public string NFOType { get; set; }
    public string ReportType { get; set; }
    public string ReportPeriodType { get; set; }

    private string pathToXsd;
    /// <summary>
    /// Any leading dots and slashes are removed on set, so "../x.xsd" is stored as "x.xsd".
    /// </summary>
    public string PathToXsd { get { return pathToXsd; } set { pathToXsd = value.TrimStart('.', '/'); } }
    public string NFOTypeRus { get; set; }
    public string ReportTypeRus { get; set; }
    public string ReportPeriodTypeRus { get; set; }
    /// <summary>
    /// JSON output omits this property when it is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string ReportMsgRus { get; set; }
}
