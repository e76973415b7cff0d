/*
 * Carries one entry point's descriptive fields as an immutable value, either all unset or copied
 * from an EntryPointDescription.
 */
namespace XBRLCoreDomain.EntryPoint;

public readonly record struct EntryPointDTO
{
    public string EntryPoint { get; init; }
    public string GroupCode { get; init; }
    public string GroupRus { get; init; }
    public string TypeCode { get; init; }
    public string TypeRus { get; init; }
    public string PeriodType { get; init; }
    public string PeriodTypeRus { get; init; }
    public string InfoRus { get; init; }
    public string Description { get; init; }

    /// <summary>
    /// Sets every field to default, which is null for these strings.
    /// </summary>
    public EntryPointDTO()
    {
        EntryPoint = default;
        GroupCode = default;
        GroupRus = default;
        TypeCode = default;
        TypeRus = default;
        PeriodType = default;
        PeriodTypeRus = default;
        InfoRus = default;
        Description = default;
    }

    /// <summary>
    /// Maps description fields to shorter names: NFOType becomes GroupCode and ReportType becomes
    /// TypeCode, and each Rus field goes to its matching field here.
    /// </summary>
    public EntryPointDTO(EntryPointDescription entryPointDescription)
    {
        // Strips every leading '.' and '/' character, so "./forms/a.xsd" becomes "forms/a.xsd".
        EntryPoint = entryPointDescription.PathToXsd.TrimStart('.', '/');
        GroupCode = entryPointDescription.NFOType;
        GroupRus = entryPointDescription.NFOTypeRus;
        TypeCode = entryPointDescription.ReportType;
        TypeRus = entryPointDescription.ReportTypeRus;
        PeriodType = entryPointDescription.ReportPeriodType;
        PeriodTypeRus = entryPointDescription.ReportPeriodTypeRus;
        InfoRus = entryPointDescription.ReportMsgRus;
        // No source field exists, so Description stays unset.
        Description = default;
    }

}
