/*
 * Turns report data, table cells and open-dimension maps into readable text, and appends
 * timestamped lines to a log file in the application base directory. UniDataDebugKey sorts members
 * by dimension and prints each raw value next to the value found through ResolveOpenValue, so the
 * key for the same data reads the same whatever the member order. Log is the only method that
 * writes anywhere, and it does so under a lock.
 */
namespace XBRLCoreService.Helpers;

internal static class XbrlDebugHelper
{
    /// <summary>
    /// Serialises appends from threads in this process so that their lines do not interleave in the
    /// file.
    /// </summary>
    private static readonly object LockObject = new();

    public static void Log(string message)
    {
        lock (LockObject)
        {
            var logPath = Path.Combine(
                AppContext.BaseDirectory,
                "xbrl-debug.log");

            // Each call opens, appends to and closes the file. The round-trip "O" format includes
            // fractional seconds and the local offset.
            File.AppendAllText(
                logPath,
                $"{DateTime.Now:O} {message}{Environment.NewLine}"
            );
        }
    }

    public static string ShortValue(string value)
    {
        if (value == null)
            return "<null>";

        // Values of up to 80 characters come back whole. Longer ones are cut to their first 80
        // characters plus "...", so a 100-character value yields 83 characters.
        if (value.Length <= 80)
            return value;

        return value.Substring(0, 80) + "...";
    }

    public static string UniDataDebugKey(
        XBRLCoreDomain.Report.Report report,
        XBRLCoreDomain.Report.UniData uniData)
    {
        if (uniData == null)
            return "<null UniData>";

        // Sorting by dimension text makes the output independent of collection order. Members with
        // a null dimension sort first.
        var explicitDimensions =
            string.Join(" | ",
                uniData.ExplicitMembers
                    .OrderBy(x => x.Dimension?.ToString())
                    .Select(x =>
                    {
                        var dimension = x.Dimension?.ToString();

                        // For explicit members, the raw value is the member's Name. When no
                        // mapping exists, raw and real show the same text.
                        var raw = x.Value?.Name;
                        var real = ResolveOpenValue(report, dimension, raw);

                        return $"E[{dimension}] raw='{raw}' real='{real}'";
                    }));

        var typedDimensions =
            string.Join(" | ",
                uniData.TypedMembers
                    .OrderBy(x => x.Dimension?.ToString())
                    .Select(x =>
                    {
                        var dimension = x.Dimension?.ToString();

                        var raw = x.Value;
                        var real = ResolveOpenValue(report, dimension, raw);

                        return $"T[{dimension}] raw='{raw}' real='{real}'";
                    }));

        return
            $"Concept='{uniData.Concept}'; " +
            $"Period='{BuildPeriodKey(uniData.Period)}'; " +
            $"Hash='{uniData.GetHashCode()}'; " +
            $"Explicit=[{explicitDimensions}]; " +
            $"Typed=[{typedDimensions}]";
    }

    public static string CellDebugKey(
        XBRLCoreDomain.Table.CellItem.Cell cell)
    {
        if (cell == null)
            return "<null Cell>";

        return
            $"row={CoordinateDebug(cell.Row)}; " +
            $"column={CoordinateDebug(cell.Column)}; " +
            $"zAxis={CoordinateDebug(cell.ZAxis)}";
    }

    public static string CoordinateDebug(
        XBRLCoreDomain.Table.CellItem.Coordinate coordinate)
    {
        if (coordinate == null)
            return "<null>";

        var result =
            new List<string>();

        // Walks the Child chain downward. For example, a parent with one child prints "id='a',
        // value='1' -> id='b', value='2'".
        while (coordinate != null)
        {
            result.Add(
                $"id='{coordinate.Id}', " +
                $"value='{coordinate.Value}'");

            coordinate = coordinate.Child;
        }

        return string.Join(" -> ", result);
    }

    public static string OpenDimensionsDebug(
        XBRLCoreDomain.Report.Report report)
    {
        // A null report, a null map and an empty map all give the same placeholder.
        if (report?.OpenDimensions == null ||
            report.OpenDimensions.Count == 0)
        {
            return "<empty OpenDimensions>";
        }

        // Sorts dimensions by key and each dimension's entries by mapped value, writing one
        // dimension per line.
        return string.Join(
            Environment.NewLine,
            report.OpenDimensions
                .OrderBy(x => x.Key)
                .Select(x =>
                    $"DIM '{x.Key}' => " +
                    string.Join(" | ",
                        x.Value
                            .OrderBy(v => v.Value)
                            .Select(v => $"{v.Key}='{v.Value}'"))));
    }

    public static string OpenGuidRefsDebug<T>(
        IEnumerable<T> refs,
        Func<T, string> selector)
    {
        // Only a null sequence is guarded. Join applies the selector once per element.
        if (refs == null)
            return "<null refs>";

        return string.Join(
            " | ",
            refs.Select(selector));
    }

    private static string ResolveOpenValue(
        XBRLCoreDomain.Report.Report report,
        string dimension,
        string value)
    {
        // With no dimension or a null value there is nothing to look up, so the value is returned
        // and null becomes an empty string.
        if (string.IsNullOrEmpty(dimension) ||
            value == null)
        {
            return value ?? string.Empty;
        }

        // Looks up the dimension first and then the raw value within it. Any miss returns the raw
        // value unchanged.
        if (report?.OpenDimensions != null &&
            report.OpenDimensions.TryGetValue(
                dimension,
                out var dims) &&
            dims.TryGetValue(value, out var real))
        {
            return real;
        }

        return value;
    }

    private static string BuildPeriodKey(
        XBRLCoreDomain.Period.PeriodInstance period)
    {
        // A null period gives an empty string; otherwise instant, start and end are joined with
        // "|".
        if (period == null)
            return string.Empty;

        return
            $"{period.Instant:O}|" +
            $"{period.StartDate:O}|" +
            $"{period.EndDate:O}";
    }
}
