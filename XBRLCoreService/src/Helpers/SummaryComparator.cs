using XBRLCoreService.Utilities;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Порядок значений открытой оси: "Свод" первым, остальные по строке.
/// </summary>
public sealed class SummaryComparator : IComparer<string>
{
    public int Compare(string x, string y)
    {
        bool xSummary = x == Constants.Summary, ySummary = y == Constants.Summary;
        if (xSummary || ySummary)
            return xSummary == ySummary ? 0 : xSummary ? -1 : 1;
        return string.CompareOrdinal(x, y);
    }
}
