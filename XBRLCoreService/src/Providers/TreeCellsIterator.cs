/*
 * Walks the header trees of a table: flattening them depth-first, picking leaves or non-abstract
 * nodes, finding a node by id, and linking children to their parents. Every walk recurses through
 * Children, so each node is expected to have a non-null Children list. Results are produced lazily
 * with yield, except for the id search and the parent linking.
 */
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Providers
{
    public static class TreeCellsIterator
    {
        public static IEnumerable<(HeaderItem? header, List<HeaderItem> children)> GetLastHeaderItemsSource(List<HeaderItem> headerItems)
        {
            // An empty input yields one (null, empty list) pair, and the loop below then adds
            // nothing.
            if (!headerItems.Any())
            {
                yield return (null, headerItems);
            }

            foreach (var headerItem in headerItems)
            {
                if (headerItem.Children.Count == 0)
                {
                    // Only leaves are yielded, each paired with its own empty Children list. For
                    // root A with leaf children B and C, this gives (B, []) then (C, []), and A
                    // itself never appears.
                    yield return (headerItem, headerItem.Children);
                }
                else
                {
                    foreach (var (lastHeader, children) in GetLastHeaderItemsSource(headerItem.Children))
                    {
                        yield return (lastHeader, children);
                    }
                }
            }
        }

        /// <summary>
        /// Method to get all header items starting from treeAxisItems as root.
        /// </summary>
        public static IEnumerable<HeaderItem> GetAllHeaderItems(this IEnumerable<HeaderItem> treeAxisItems)
        {
            foreach (var headerItem in treeAxisItems)
            {
                yield return headerItem;

                // The order is pre-order: each parent comes before all of its descendants.
                foreach (var item in GetAllHeaderItems(headerItem.Children))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Method to get all header items from whole table.
        /// </summary>
        internal static IEnumerable<HeaderItem> GetAllHeaderItems(TreeBasedTable table)
            => GetAllHeaderItems(table.Rows.Union(table.Columns));

        /// <summary>
        /// Method to get only last cells, for nodes as root (any level).
        /// </summary>
        internal static IEnumerable<HeaderItem> GetLastLevelCells(IEnumerable<HeaderItem> treeAxisItems)
        {
            foreach (var headerItem in treeAxisItems)
            {
                // Every non-abstract node at any depth is yielded, not just leaves. Its children
                // are still visited afterwards.
                if (!headerItem.IsAbstract)
                {
                    yield return headerItem;
                }

                foreach (var item in GetLastLevelCells(headerItem.Children))
                {
                    yield return item;
                }
            }
        }

        public static HeaderItem? FindById(IEnumerable<HeaderItem> treeAxisItems, string id)
        {
            foreach (var headerItem in treeAxisItems)
            {
                // Returns the first match in pre-order, so when ids repeat, the earlier or
                // shallower node wins.
                if (headerItem.Id == id)
                {
                    return headerItem;
                }
                if (headerItem.Children.Count > 0)
                {
                    var result = FindById(headerItem.Children, id);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        internal static HeaderItem? FindById(TreeBasedTable table, string id)
            => FindById(table.Rows, id) ?? FindById(table.Columns, id) ?? FindById(table.ZAxies, id);

        /// <summary>
        /// Method to set references to every header from trees.
        /// </summary>
        internal static void SetParentForChildrenInTree(this TreeBasedTable table)
        {
            // Roots get null as their parent, so the links on root headers are left unchanged.
            SetParentForChildren(table.Rows, null);
            SetParentForChildren(table.Columns, null);
            SetParentForChildren(table.ZAxies, null);
        }

        private static void SetParentForChildren(IEnumerable<HeaderItem> headerItems, HeaderItem? parent)
        {
            foreach (var headerItem in headerItems)
            {
                if (parent != null)
                {
                    // Both the id and the object reference are set, so either can be used to move
                    // up the tree.
                    headerItem.ParentId = parent.Id;
                    headerItem.Parent = parent;
                }

                SetParentForChildren(headerItem.Children, headerItem);
            }
        }
    }
}
