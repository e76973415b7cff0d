/*
 * Turns a TreeBasedTable into the TableStructure shape by copying its role label, enums,
 * namespaces and template values, and rebuilding its row, column and Z-axis header trees
 * recursively. Period expressions on each header hold ids, which are swapped for the expressions
 * found in xpathExpressionsById.
 */
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Report.Period;
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Mappers;

public static class ExcelTableMapper
{
    public static TableStructure MapToExcelTable(
        TreeBasedTable treeBasedTable,
        Dictionary<string, string> xpathExpressionsById)
    {
        // Rows, Columns and ZAxies get lazy Select sequences, so each enumeration builds new DTOs.
        // Only Children is made into a list.
        return new TableStructure
        {
            RoleLabel = treeBasedTable.Role.Label,
            Columns = ToHeaderItemUtDto(treeBasedTable.Columns, xpathExpressionsById),
            Rows = ToHeaderItemUtDto(treeBasedTable.Rows, xpathExpressionsById),
            ZAxies = ToHeaderItemUtDto(treeBasedTable.ZAxies, xpathExpressionsById),
            Enums = treeBasedTable.Enums,
            Namespaces = treeBasedTable.Namespaces,
            UniDataTemplates = treeBasedTable.UniDataTemplates.Values
        };
    }

    private static IEnumerable<HeaderItemUtDto>? ToHeaderItemUtDto(
        IEnumerable<HeaderItem>? headerItems,
        Dictionary<string, string> xpathExpressionsById)
    {
        if (headerItems == null)
        {
            // A null axis stays null instead of becoming an empty sequence.
            return null;
        }

        return headerItems.Select(h => new HeaderItemUtDto(h.Id)
        {
            RcCode = h.RcCode,
            FactName = h.FactName,
            IsOpenNode = h.IsOpenNode,
            Label = h.Label,
            PeriodExpressions = ToPeriodExpressionsUtDto(h.PeriodExpressions, xpathExpressionsById),
            IsAbstract = h.IsAbstract,
            Children = ToHeaderItemUtDto(h.Children, xpathExpressionsById).ToList(),
            Constraint = h.Constraint,
            Level = h.Level,
            DisabledCells = h.DisabledCells
        });
    }

    private static IEnumerable<PeriodExpressionsUtDto> ToPeriodExpressionsUtDto(
        List<PeriodExpressions>? periodExpressions,
        Dictionary<string, string> xpathExpressionsById)
        => (periodExpressions?.Select(p => new PeriodExpressionsUtDto
        {
            XbrlPeriodType = p.XbrlPeriodType,
            Tag = p.Tag,
            Instant = p.InstantId != null ? xpathExpressionsById.GetValueOrDefault(p.InstantId) : null,
            DurationStart = p.DurationStarId != null ? xpathExpressionsById.GetValueOrDefault(p.DurationStarId) : null,
            DurationEnd = p.DurationEndId != null ? xpathExpressionsById.GetValueOrDefault(p.DurationEndId) : null
        })) ?? new List<PeriodExpressionsUtDto>();
}
