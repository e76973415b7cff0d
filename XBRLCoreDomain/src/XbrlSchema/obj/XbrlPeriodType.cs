/*
 * Capitalized instant and duration period kinds, in a separate namespace.
 */
namespace XBRLCoreDomain.XbrlSchema.obj;

public enum XbrlPeriodType
{
    Instant,
    Duration,
}
