namespace XBRLCoreDomain.EntryPoint;

/// <summary>
/// Тип отчета внутри типа НФО с его точками входа
/// </summary>
public sealed record ReportType
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<EntryPointDTO> EntryPoints { get; set; } = new();

    public ReportType(string id, string name)
    {
        Id = id;
        Name = name;
    }
}
