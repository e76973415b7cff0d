/*
 * Trims a table's column tree to the given ids and drops unified-data templates tied to removed
 * columns. A listed column is kept with all of its children. An unlisted column is pruned
 * recursively and removed only when none of its children survive. Template keys that contain a
 * removed id wrapped in $ signs, such as $c1$, are discarded.
 */
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Providers;

public class ReestrColumnCleaner
{
    public void PrepareReestrTable(TreeBasedTable table, HashSet<string> reestrColumnIds)
    {
        var removedColumns = new List<string>();
        table.Columns = RemoveNotNeededColumns(table.Columns.ToList(), reestrColumnIds, removedColumns);

        table.UniDataTemplates.Values = table.UniDataTemplates.Values
            .Where(x => !removedColumns.Any(y => x.Key.Contains($"${y}$")))
            .ToDictionary(x => x.Key, x => x.Value);
    }

    private List<HeaderItem> RemoveNotNeededColumns(List<HeaderItem> columns, HashSet<string> reestrColumnIds, List<string> removedColumns)
    {
        for (var i = 0; i < columns.Count; i++)
        {
            if (!reestrColumnIds.Contains(columns[i].Id))
            {
                columns[i].Children = RemoveNotNeededColumns(columns[i].Children, reestrColumnIds, removedColumns);
                if (columns[i].Children.Count == 0)
                {
                    removedColumns.Add(columns[i].Id);
                    // The decrement keeps the index on the item that shifted into this slot.
                    columns.RemoveAt(i--);
                }
            }
        }

        return columns;
    }
}
