/*
 * Checks ReportMask.Matches case by case. All accepts any id and an empty mask accepts none. A
 * combined mask rejects an id that fits neither flag. Custom rejects test_report even in lower
 * case, while Test accepts TEST_report.
 */
using XBRLCoreDomain.Report;
using Xunit;

namespace XBRLCore.Tests;

public class ReportMaskTests
{
    [Theory]
    [InlineData(ReportMask.All, "anything", true)]
    [InlineData(ReportMask.Nika, "2023_0101_12345_678", true)]
    [InlineData(ReportMask.Nika, "2023_0101_12345_67", false)]
    [InlineData(ReportMask.Guid, "b45b900f-6354-44c0-9495-94acc43882f9", true)]
    [InlineData(ReportMask.Test, "TEST_report", true)]
    [InlineData(ReportMask.Custom, "my_report", true)]
    [InlineData(ReportMask.Custom, "test_report", false)]
    [InlineData(ReportMask.Nika | ReportMask.Guid, "my_report", false)]
    [InlineData((ReportMask)0, "my_report", false)]
    public void Matches_follows_the_flags(ReportMask mask, string id, bool expected)
        => Assert.Equal(expected, mask.Matches(id));
}
