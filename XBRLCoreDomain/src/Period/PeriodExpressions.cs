/*
 * Pairs a tag with the ids of period expressions, and the chosen constructor decides the period
 * type. The two-string form fills an instant id. The three-string form fills start and end ids.
 * The parameterless form leaves every property unset.
 */
namespace XBRLCoreDomain.Period;

public record PeriodExpressions
{
    public PeriodExpressions()
    {
    }
    
    public PeriodExpressions(string instantId, string tag)
    {
        Tag = tag;
        InstantId = instantId;
        XbrlPeriodType = XbrlPeriodType.instant;
    }
    
    public PeriodExpressions(string durationStarId, string durationEndId, string tag)
    {
        Tag = tag;
        DurationStarId = durationStarId;
        DurationEndId = durationEndId;
        XbrlPeriodType = XbrlPeriodType.duration;
    }
    
    /// <summary>
    /// Set only by the constructors or an initializer, never inferred from which ids are filled.
    /// </summary>
    public XbrlPeriodType XbrlPeriodType { get; init; }
    public string Tag { get; init; }
    
    /// <summary>
    /// Начальная дата
    /// </summary>
    public string DurationStarId { get; init; }
    
    /// <summary>
    /// Конечная дата
    /// </summary>
    public string DurationEndId { get; init; }

    public string InstantId { get; init; }
}
