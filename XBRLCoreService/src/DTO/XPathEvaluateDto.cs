namespace XBRLCoreService.DTO;

/// <summary>
/// Вычисление выражений XPath в контексте таксономии
/// </summary>
public record XPathEvaluateDto
{
    public string TaxonomyId { get; set; }

    public List<KeyValuePair<string, string>> Parameters { get; set; } = new();

    public List<string> Xpath { get; set; } = new();
}
