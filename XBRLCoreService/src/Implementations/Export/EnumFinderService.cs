/*
 * Turns a raw cell value into the value written on export. A value with a report namespace prefix
 * is replaced by an enum label. Any other value is tagged with an extension list name. Both
 * searches start at a row or column coordinate and follow its Child chain, looking up each header
 * item with TreeCellsIterator.FindById and reading its Constraint.
 */
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;

using XBRLCoreService.Interfaces.Export;
using XBRLCoreService.Providers;

namespace XBRLCoreService.Implementations.Export
{
    using Report = XBRLCoreDomain.Report.Report;

    public class EnumFinderService : IEnumFinderService
    {
        /// <summary>
        /// A value counts as prefixed when it starts with a namespace key plus ':', e.g. key "eba"
        /// and value "eba:x1". The row chain is searched first. The column chain is tried only when
        /// the row result equals a plain MatrixValue of the input.
        /// </summary>
        public MatrixValue GetEnumValueIfNeed(Report report, TreeBasedTable table, Cell cell, string value)
        {
            if (report.Namespaces.Any(x => value.StartsWith(x.Key + ":")))
            {
                var newValue = FindEnumValue(table, table.Rows, cell.Row, value);

                if (newValue.Equals(new MatrixValue(value)))
                {
                    newValue = FindEnumValue(table, table.Columns, cell.Column, value);
                }
                return newValue;
            }
            else
            {
                // Columns are searched first. Their result is passed into the row search, which
                // returns a non-empty name unchanged, so a column name wins and rows only fill in
                // when columns give none.
                string extensionListName = FindExtensionListName(table.Columns, cell.Column, string.Empty);
                extensionListName = FindExtensionListName(table.Rows, cell.Row, extensionListName);
                return new MatrixValue(value, extensionListName);
            }
        }

        /// <summary>
        /// Stops at the first header item on the chain that resolves. On the same item, an
        /// extension list name takes priority over an enum label. Coordinate must not be null,
        /// because its Id is read before the loop test. If nothing resolves, the input comes back
        /// unlabelled.
        /// </summary>
        private MatrixValue FindEnumValue(TreeBasedTable table, IEnumerable<HeaderItem> headerItems, Coordinate coordinate, string value)
        {
            do
            {
                var related = TreeCellsIterator.FindById(headerItems, coordinate.Id);

                if (related?.Constraint != null)
                {
                    var extensionListName = related.Constraint.ExtensionListName;
                    
                    if (!string.IsNullOrEmpty(extensionListName))
                    {
                        return new MatrixValue(value, extensionListName);
                    }

                    if (related.Constraint.EnumId is { } enumId &&
                        table.Enums.TryGetValue(enumId, out var items))
                    {
                        // The enum items are matched on exact Value, and only a match with a
                        // non-null Label ends the walk.
                        var findItem = items.FirstOrDefault(x => x.Value == value);
                        if (findItem.Label != null)
                        {
                            return new MatrixValue(findItem.Label);
                        }
                    }
                }
                coordinate = coordinate.Child;
            }
            while (coordinate != null);
            return new MatrixValue(value);
        }

        private string FindExtensionListName(IEnumerable<HeaderItem> headerItems, Coordinate coordinate, string extensionListName)
        {
            if (!string.IsNullOrEmpty(extensionListName))
            {
                return extensionListName;
            }

            do
            {
                var related = TreeCellsIterator.FindById(headerItems, coordinate.Id);
                // Open nodes are passed over even when their constraint carries an extension list
                // name.
                if (!string.IsNullOrEmpty(related.Constraint?.ExtensionListName) && 
                    !related.IsOpenNode)
                {
                    return related.Constraint.ExtensionListName;
                }
                coordinate = coordinate.Child;
            }
            while (coordinate != null);
            return extensionListName;
        }

        public string GetOpenRowEnumValue(TreeBasedTable table, string value, string yId)
        {
            // Joining rows and columns lets yId match a header item on either axis.
            var allHeaders = table.Rows.Union(table.Columns);

            var constraint = TreeCellsIterator.FindById(allHeaders, yId).Constraint;
            // When the constraint names an enum, the value is replaced by the label of the first
            // item whose Value equals it.
            if (constraint?.EnumId is { } enumId)
            {
                value = table.Enums[enumId].FirstOrDefault(x => x.Value == value).Label;
            }

            return value;
        }
    }
}
