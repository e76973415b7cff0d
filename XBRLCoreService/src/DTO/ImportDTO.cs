/*
 * Carries the options for importing a report stream. The ConsolidatedDTO constructor always sets
 * Rewrite and copies CheckBelonging, and ReplacePeriods starts as true.
 */
namespace XBRLCoreService.DTO;

public record ImportDto
{
    public ImportDto() { }

    public ImportDto(ConsolidatedDTO consolidatedDTO)
    {
        Rewrite = true;
        CheckBelonging = consolidatedDTO.CheckBelonging;
    }
    #region P R O P S
    public string ReportId { get; set; }

    public bool Rewrite { get; set; }

    public bool CheckBelonging { get; set; }

    public Stream ImportedReport { get; set; }

    public bool ReplacePeriods { get; set; } = true;
    #endregion
}
