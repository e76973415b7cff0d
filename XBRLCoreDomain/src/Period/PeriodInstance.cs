/*
 * Turns period date strings into DateTime values and records whether they form an instant or a
 * duration. The string constructors throw on text they cannot parse. The ContextPeriod constructor
 * uses TryParse instead and leaves any unparsed date at DateTime's default. Dates go through
 * DateTimeJsonConverter for System.Text.Json. Equality compares all four properties, while the
 * hash uses only the short date strings of the fields that matter for the period type.
 */
using System.Text.Json.Serialization;
using XBRLCoreDomain.Extensions;
using XBRLCoreDomain.Serialization;

namespace XBRLCoreDomain.Period;

/// <summary>
///     Значение периода - момент времени
/// </summary>
public record PeriodInstance
{
    /// <summary>
    /// Для json сериализации
    /// </summary>
    public PeriodInstance()
    {
    }

    public PeriodInstance(string instant)
    {
        Instant = DateTime.Parse(instant);
        XbrlPeriodType = XbrlPeriodType.instant;
    }

    public PeriodInstance(string startDate, string endDate)
    {
        StartDate = DateTime.Parse(startDate);
        EndDate = DateTime.Parse(endDate);
        XbrlPeriodType = XbrlPeriodType.duration;
    }

    /// <summary>
    ///     Использовать для cosmos
    /// </summary>
    /// <param name="contextPeriod"></param>
    /// <param name="xbrlPeriodType"></param>
    public PeriodInstance(ContextPeriod contextPeriod, XbrlPeriodType xbrlPeriodType)
    {
        // An instant string that fails to parse falls through, and the next check then returns, so
        // the object keeps its default dates.
        if (xbrlPeriodType == XbrlPeriodType.instant &&
            DateTime.TryParse(contextPeriod.Instant, out var instantDate))
        {
            Instant = instantDate;
            return;
        }

        // Any type other than duration returns here, including an instant whose string did not
        // parse, so all dates stay at DateTime.MinValue.
        if (xbrlPeriodType != XbrlPeriodType.duration)
        {
            return;
        }

        XbrlPeriodType = XbrlPeriodType.duration;

        // Start and end are parsed independently, so one bad bound leaves just that date at its
        // default while the other is still set.
        if (DateTime.TryParse(contextPeriod.DurationStart, out var startDate))
        {
            StartDate = startDate;
        }

        if (DateTime.TryParse(contextPeriod.DurationEnd, out var endDate))
        {
            EndDate = endDate;
        }
    }

    public XbrlPeriodType XbrlPeriodType { get; set; }

    [JsonConverter(typeof(DateTimeJsonConverter))]
    public DateTime Instant { get; set; }

    [JsonConverter(typeof(DateTimeJsonConverter))]
    public DateTime StartDate { get; set; }

    [JsonConverter(typeof(DateTimeJsonConverter))]
    public DateTime EndDate { get; set; }

    /// <summary>
    /// Compares exact DateTime values including time of day, whereas GetHashCode sees only the date
    /// part; objects equal here still share a hash.
    /// </summary>
    public virtual bool Equals(PeriodInstance? other)
    {
        return other != null &&
               Instant == other.Instant &&
               StartDate == other.StartDate &&
               EndDate == other.EndDate &&
               XbrlPeriodType == other.XbrlPeriodType;
    }

    public override int GetHashCode()
    {
        if (XbrlPeriodType != XbrlPeriodType.instant)
        {
            // A duration's hash is the sum of the HashCode extension over both bounds' short date
            // strings, which follow the current culture.
            return StartDate.ToShortDateString().HashCode() + EndDate.ToShortDateString().HashCode();
        }

        return Instant.ToShortDateString().HashCode();
    }

    /// <summary>
    ///     <inheritdoc />
    /// </summary>
    public override string ToString()
    {
        // A non-default Instant takes priority even on a duration; otherwise start and end are
        // printed as dd.MM.yyyy joined by @.
        if (Instant != default)
        {
            return Instant.ToString("dd.MM.yyyy");
        }

        return $"{StartDate:dd.MM.yyyy}@{EndDate:dd.MM.yyyy}";
    }
}
