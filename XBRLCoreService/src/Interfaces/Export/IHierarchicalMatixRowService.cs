/*
 * Builds, from a table and a report, a concurrent map from pair keys to nested dictionaries of
 * MatrixValue that have default values; the decimal separator defaults to a period. A second
 * method derives a pair key from a coordinate and an existing pair key, starting at level 0.
 */
using System.Collections.Concurrent;
using XBRLCoreDomain;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLTaxonomy.Utilities.Models;

namespace XBRLCoreService.Interfaces.Export
{
    public interface IHierarchicalMatixRowService
    {
        ConcurrentDictionary<DictionaryKey<string, string>, Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>> CreateHierarchicalValues(TreeBasedTable table, XBRLCoreDomain.Report.Report report, string decimalSeparator = ".");
        DictionaryKey<string, string> GetHierarchicalKey(TreeBasedTable table, Coordinate coordinate, DictionaryKey<string, string> hierarchicalKeys, int level = 0);
    }
}
