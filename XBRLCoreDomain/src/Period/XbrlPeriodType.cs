/*
 * Lowercase period kinds, spelled like the XBRL instance element names.
 */
namespace XBRLCoreDomain.Period;

public enum XbrlPeriodType
{
    instant,
    duration
}
