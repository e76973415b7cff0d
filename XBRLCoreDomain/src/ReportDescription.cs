/*
 * Holds a report's metadata without its cell data; ReportFileStorage.DescriptionOf copies exactly
 * these fields when it writes a report's separate description file.
 */
using XBRLCoreDomain.Period;

namespace XBRLCoreDomain;

/// <summary>
/// Описание отчета: всё, кроме данных ячеек
/// </summary>
public record ReportDescription
{
    public string Identifier { get; set; }
    public string Id { get; set; }
    public string EntryPoint { get; set; }
    public string TaxonomyVersion { get; set; }
    /// <summary>
    /// Saving a Report that has no comment keeps the comment of the description already stored.
    /// </summary>
    public string UasdComment { get; set; }
    public ContextPeriod ContextPeriod { get; set; }
    public Dictionary<string, string> Parameters { get; set; } = new();
    public DateTime CreationDate { get; set; }
}
