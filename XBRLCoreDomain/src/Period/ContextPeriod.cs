/*
 * Raw period date strings: one instant, or a duration's start and end.
 */
namespace XBRLCoreDomain.Period;

public record ContextPeriod
{
    public string Instant { get; set; }
    public string DurationStart { get; set; }
    public string DurationEnd { get; set; }
}
