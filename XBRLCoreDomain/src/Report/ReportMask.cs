/*
 * Bit flags for report kinds; All combines the four single bits into 15.
 */
using System.Diagnostics.CodeAnalysis;

namespace XBRLCoreDomain.Report
{
    [Flags, SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ReportMask
    {
        Nika = 1,
        Guid = 2,
        Custom = 4,
        Test = 8,
        All = Nika | Guid | Custom | Test,
    }
}
