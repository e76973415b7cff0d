/*
 * Binds report facts to the cells of a tree-based table. Match walks each fact of the report and
 * looks up the fact's templates in the table by the fact itself. For each template it builds a
 * Cell whose row, column and optional z-axis coordinates come from header items found by id, then
 * adds the cell with the fact's value to the table. Coordinates are built from a header item up
 * through its parents, so Match links the parents before any lookup. Open dimensions whose header
 * node is open are copied to the table in sorted order.
 */
using System.Collections.Concurrent;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Template;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Providers;
using XBRLCoreService.StateMachine;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreService.Implementations.Report;

using Report = XBRLCoreDomain.Report.Report;

public class OpenMatcherService : IOpenMatcherService
{
    /// <summary>
    /// Returns a copy of the template that carries the fact's period, with each template member's
    /// Value set from the fact member it equals. If no fact member equals one, the null dereference
    /// throws, and Match reports it through the state.
    /// </summary>
    public UniData CloneWithEnteredByUserValues(UniData fact, UniData uniDataTemplate)
    {
        var fitleredFact = uniDataTemplate with
        {
            Period = fact.Period
        };

        foreach (var templateTypedMember in fitleredFact.TypedMembers)
        {
            templateTypedMember.Value = fact.TypedMembers.FirstOrDefault(templateTypedMember.Equals)!.Value;
        }

        foreach (var templateExplicitMember in fitleredFact.ExplicitMembers)
        {
            templateExplicitMember.Value = fact.ExplicitMembers.FirstOrDefault(templateExplicitMember.Equals)!.Value;
        }

        return fitleredFact;
    }


    /// <summary>
    /// The key holds tree ids joined by '$': row first, column second and an optional z-axis third.
    /// For example, "r1$c2" gives row r1, column c2 and no z coordinate.
    /// </summary>
    public Cell CreateCell(TreeBasedTable table, UniData fact, KeyValuePair<string, UniDataTemplate> uniDataTemplate)
    {
        var underlyingTemplate = CloneWithEnteredByUserValues(fact, uniDataTemplate.Value);
        var treeIds = uniDataTemplate.Key.Split('$', StringSplitOptions.RemoveEmptyEntries);
        var column = GetCoordinate(TreeCellsIterator.FindById(table.Columns, treeIds[1]), underlyingTemplate);
        var row = GetCoordinate(TreeCellsIterator.FindById(table.Rows, treeIds[0]), underlyingTemplate);
        var zAsix = HasZAsix(treeIds) ? GetCoordinate(TreeCellsIterator.FindById(table.ZAxies, treeIds[2]), underlyingTemplate) : null;
        return new Cell(column, row, zAsix);
    }

    /// <summary>
    /// Builds the coordinate chain from the root down. Each call wraps the coordinate made so far
    /// as the Child of its parent's coordinate, so the returned value is the root header's
    /// coordinate and the given header sits at the bottom. Date headers are keyed by the fact's
    /// period, and other headers by the open member value.
    /// </summary>
    private Coordinate GetCoordinate(HeaderItem headerItem, UniData reportValue, Coordinate? child = null)
    {
        var key = headerItem.Constraint?.InputType == CellType.DATE
            ? reportValue.Period.ToString()
            : GetKeyByOpenValue(headerItem, reportValue);
        var item = new Coordinate(headerItem.Id, key) { Child = child };
        return headerItem.Parent == null! ? item : GetCoordinate(headerItem.Parent, reportValue, item);
    }

    /// <summary>
    /// Only open nodes get a key. A typed member bound to the header wins over an explicit one,
    /// whose Name is used instead, and no match gives an empty key.
    /// </summary>
    private string GetKeyByOpenValue(HeaderItem headerItem, UniData reportValue)
    {
        if (!headerItem.IsOpenNode)
        {
            return string.Empty;
        }

        var value = reportValue.TypedMembers.FirstOrDefault(x => x.HeaderItemId == headerItem.Id)?.Value 
                    ??
                    reportValue.ExplicitMembers.FirstOrDefault(x => x.HeaderItemId == headerItem.Id)?.Value.Name;

        return value ?? string.Empty;
    }

    private bool HasZAsix(string[] ids)
    {
        return ids.Length == 3;
    }

    public TreeBasedTable Match(TreeBasedTable table, Report report, IState state)
    {
        // Parent links must be set first, because GetCoordinate climbs Parent to build
        // coordinates.
        TreeCellsIterator.SetParentForChildrenInTree(table);

        foreach (var fact in report.Data)
        {
            try
            {
                // Runs at once and returns the original GUID names in member order, which
                // RestoreExplicitGuidValues writes back by position.
                var explicitMembers = ReplaceExplicitGuidToRealValue(report, fact.Key);

                if (table.UniDataTemplates.TryGetValue(fact.Key, out var uniDataTemplates))
                {
                    foreach (var uniDataTemplate in uniDataTemplates)
                    {
                        // Names are set back to the GUIDs before each cell is built, so every
                        // template sees the same member values and the fact keeps its GUID names
                        // after it is processed.
                        RestoreExplicitGuidValues(fact, explicitMembers);
                        var cell = CreateCell(table, fact.Key, uniDataTemplate);
                        table.CellValues.Add(new KeyValuePair<Cell, CellValue>(cell, fact.Value));
                    }
                }
                else
                {
                    // Facts with no template are skipped, but they still get their GUID names
                    // back.
                    RestoreExplicitGuidValues(fact, explicitMembers);
                }
            }
            catch (Exception ex)
            {
                // A failure on one fact is reported through the state, with the fact as indented
                // JSON and its value, and the loop goes on with the next fact.
                state.Next($"Ошибка связывания. {ex}.{Environment.NewLine}" +
                           $"Undata={System.Text.Json.JsonSerializer.Serialize(fact.Key, new System.Text.Json.JsonSerializerOptions { WriteIndented = true })}; " +
                           $"Значение факта = {fact.Value.Value};");
            }
        }

        foreach (var openDimension in report.OpenDimensions)
        {
            // Finds the header id mapped to this dimension key. The default Key is null when no
            // header id is mapped.
            var treeItemId = table.HeaderIdsWithOpenMembers
                .FirstOrDefault(x => x.Value == openDimension.Key).Key;
            if (treeItemId != null && TreeCellsIterator.FindById(table, treeItemId).IsOpenNode)
            {
                table.OpenDimensions.Add(treeItemId, 
                    new Dictionary<string, string>(openDimension.Value.OrderBy(x => x.Value, new SummaryComparator())));
            }
        }

        table.ReportParameters = report.Parameters;
        // An empty or missing identifier is replaced by a fixed default.
        table.ReportMetaData.Add("identifier", string.IsNullOrEmpty(report.Identifier) ? "1111111111111" : report.Identifier);

        if (table.CellValues.Count == 0)
        {
            state.Next($"Warning    В отчете {report.Id} для раздела {table.Role.Name} не найдены данные для связывания.");
        }
        return table;
    }

    /// <summary>
    /// Throws KeyNotFoundException if the dimension or the GUID is not in the report's open
    /// dimensions, and Match catches it for that fact.
    /// </summary>
    private List<string> ReplaceExplicitGuidToRealValue(Report report, UniData fact)
    {
        return fact.ExplicitMembers.Select(member =>
        {
            var guid = member.Value.Name;
            member.Value.Name = report.OpenDimensions[member.Dimension.ToString()][guid];
            return guid;
        }).ToList();
    }

    /// <summary>
    /// Expects guidValues to be in the same order as ExplicitMembers and at least as long.
    /// </summary>
    private void RestoreExplicitGuidValues(KeyValuePair<UniData, CellValue> fact, List<string> guidValues)
    {
        for (var i = 0; i < fact.Key.ExplicitMembers.Count; i++)
        {
            fact.Key.ExplicitMembers[i].Value.Name = guidValues[i];
        }
    }
}
