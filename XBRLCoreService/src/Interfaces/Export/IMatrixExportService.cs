/*
 * Exports a report by id into a map keyed by string, where each value maps pair keys to lists of
 * pairs of MatrixValue lists; the concatenations select what is taken.
 * GetTableFromConcatenationAsync and GetMatrix take the report object directly, and GetMatrix
 * returns the inner map for one table.
 */
using System.Collections.Concurrent;
using XBRLCoreDomain;
using XBRLCoreDomain.Table;
using XBRLTaxonomy.Utilities.Models;

namespace XBRLCoreService.Interfaces.Export
{
    public interface IMatrixExportService
    {
        Task<ConcurrentDictionary<string, ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>>> ExportAsync(string reportId, IEnumerable<string> concatenations, string decimalSeparator = ".");
        Task<TreeBasedTable> GetTableFromConcatenationAsync(XBRLCoreDomain.Report.Report report, IEnumerable<string> keys);
        ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> GetMatrix(XBRLCoreDomain.Report.Report report, TreeBasedTable table, IEnumerable<string> keys, string decimalSeparator);
    }
}
