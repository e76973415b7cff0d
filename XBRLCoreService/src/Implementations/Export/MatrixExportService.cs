/*
 * Builds the matrix export of a stored report, where each requested concatenation is a
 * space-separated list of keys that maps to one taxonomy table. ExportAsync validates the decimal
 * separator, loads the report once, and for each concatenation finds the table from the first
 * key's role short name. It then either builds a single row of header labels or asks the
 * hierarchical row service for grouped values and turns them into header/value row pairs. Results
 * are keyed first by concatenation string, then by Z-axis key.
 */
using System.Collections.Concurrent;
using System.Net;
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.Report;
using XBRLCoreService.Implementations.XRBL;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Export;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Utilities.Models;
using XBRLCoreDomain.Template;

namespace XBRLCoreService.Implementations.Export
{
	public class MatrixExportService : IMatrixExportService
	{
		private readonly IStorage reportStorage;

		private readonly IStructureTableService structureTableService;

		private readonly IHierarchicalMatixRowService hierarchicalMatixRowService;

		private readonly IUnidataTemplatePreparator unidataTemplatePreparator;

		/// <summary>
		/// Each dependency is resolved from the provider through a GetService overload that names
		/// both interface and implementation.
		/// </summary>
		public MatrixExportService(IServiceProvider serviceProvider)
		{
			hierarchicalMatixRowService = serviceProvider.GetService<IHierarchicalMatixRowService, HierarchicalMatixRowService>();
			reportStorage = serviceProvider.GetService<IStorage, ReportFileStorage>();
			structureTableService = serviceProvider.GetService<IStructureTableService, StructureTableService>();
			unidataTemplatePreparator = serviceProvider.GetService<IUnidataTemplatePreparator, UnidataTemplatePreparator>();
		}

		public async Task<ConcurrentDictionary<string, ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>>> ExportAsync(string reportId, IEnumerable<string> concatenations, string decimalSeparator = ".")
		{
			// Checked before the report is loaded, so a bad separator fails with BadRequest
			// without touching storage.
			ValidateDecimalSeparator(decimalSeparator);
			XBRLCoreDomain.Report.Report report = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(reportId);
			var concatenationsValues = new ConcurrentDictionary<string, ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>>();
			foreach (string concatenation in concatenations)
			{
				// Empty entries are removed, so repeated spaces yield no empty keys; identical
				// concatenation strings share one result entry, and the later one replaces the
				// earlier.
				string[] keys = concatenation.Split(" ", StringSplitOptions.RemoveEmptyEntries);
				TreeBasedTable table = await GetTableFromConcatenationAsync(report, keys);
				concatenationsValues[concatenation] = GetMatrix(report, table, keys, decimalSeparator);
			}
			return concatenationsValues;
		}

		private static void ValidateDecimalSeparator(string decimalSeparator)
		{
			if (!(decimalSeparator == ".") && !(decimalSeparator == ","))
			{
				throw new ReportException(HttpStatusCode.BadRequest, "Параметр decimalSeparator должен быть '.' или ','.");
			}
		}

		public async Task<TreeBasedTable> GetTableFromConcatenationAsync(XBRLCoreDomain.Report.Report report, IEnumerable<string> keys)
		{
			// Only the first key chooses the table: its text before the first ':' is the role
			// short name, with a "C_" prefix removed, so "C_abc:..." looks for role "abc".
			var key = keys.FirstOrDefault();
			string roleShortName = key.Split(':')[0];
			if (IsOpenRowKey(roleShortName))
			{
				roleShortName = roleShortName[2..^0];
			}
			IEnumerable<Role> roles = await structureTableService.GetRolesAsync(report.EntryPoint);
			// Roles are compared by their short names, and the first match is used.
			Role role = roles.FirstOrDefault((Role x) => x.Name.GetShortRoleName() == roleShortName);
			if (role != default(Role))
			{
				TreeBasedTable sourceTable = await structureTableService.StructureTableAsync(report.TaxonomyVersion, report.EntryPoint, role, report.ContextPeriod, report.Parameters);
				// Parent links and HasKey flags are set on the table before it is returned.
				sourceTable.SetParentForChildrenInTree();
				unidataTemplatePreparator.UpdateHasKey(sourceTable, report);
				return sourceTable;
			}
			throw new ReportException(HttpStatusCode.NotFound, "Не найден раздел с окончанием " + roleShortName + ". Сокращенное название роли в \"сцепке\" должно совпадать с окончанием роли. " +
				"Проверьте правильность сцепки и названия ролей в таксономии.");
		}

		public ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> GetMatrix(XBRLCoreDomain.Report.Report report, TreeBasedTable table, IEnumerable<string> keys, string decimalSeparator)
		{
			// When every key is a "C_" key without 'N', no fact values are read and only labels
			// are returned.
			if (IsOnlyDateInHeaders(keys))
			{
				return PopulateHeadersWithDate(table, keys);
			}
			var hierarchicalValues = hierarchicalMatixRowService.CreateHierarchicalValues(table, report, decimalSeparator);
			return GetMatrixResult(table, keys, hierarchicalValues);
		}

		private bool IsOnlyDateInHeaders(IEnumerable<string> keys)
		{
			// A key without the "C_" prefix, or with an 'N' anywhere in it, sends the whole
			// concatenation down the fact-value path; an empty key list counts as all dates.
			return keys.All(x => IsOpenRowKey(x) && !x.Contains('N'));
		}

		private bool IsOpenRowKey(string key)
		{
			return key.StartsWith("C_");
		}

		private ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> PopulateHeadersWithDate(TreeBasedTable table, IEnumerable<string> keys)
		{
			var headers = new List<MatrixValue>();
			foreach (var key in keys)
			{
				var items = GetItemsWithDateInHeader(table, key);
				// The whole key is used as the header id; if no item is found, the header holds a
				// null label.
				headers.Add(new MatrixValue(TreeCellsIterator.FindById(items, key)?.Label));
			}

			var result = new ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>();
			// One group keyed ("", "") holding one pair: the left list has a single empty value
			// and the right list has the header labels in key order.
			result.TryAdd(new DictionaryKey<string, string>() { { string.Empty, string.Empty} },
				new List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>()
				{ new KeyValuePair<List<MatrixValue>, List<MatrixValue>>(new List<MatrixValue>() { new MatrixValue(string.Empty) }, headers) });

			return result;
		}

		private IEnumerable<HeaderItem> GetItemsWithDateInHeader(TreeBasedTable table, string key)
		{
			// The third ':'-separated part chooses the axis: "0" picks Columns, and any other
			// value picks Rows.
			var datePart = key.Split(':')[2];
			if (datePart == "0")
			{
				return table.Columns;
			}
			return table.Rows;
		}

		/// <summary>
		/// For each Z group, turns every open row into a pair of a header list and a value list,
		/// with one value per key in key order.
		/// </summary>
		private ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>> GetMatrixResult(TreeBasedTable table, IEnumerable<string> keys, ConcurrentDictionary<DictionaryKey<string, string>, Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>> hierarchicalValues)
		{
			var result = new ConcurrentDictionary<DictionaryKey<string, string>, List<KeyValuePair<List<MatrixValue>, List<MatrixValue>>>>();
			foreach (KeyValuePair<DictionaryKey<string, string>, Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>> columnValue in hierarchicalValues)
			{
				DictionaryKey<List<MatrixValue>, List<MatrixValue>> concatenatedRows = new DictionaryKey<List<MatrixValue>, List<MatrixValue>>();
				using var enumerator = columnValue.Value.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>> hierarchicalRowValue = enumerator.Current;
					// Open-row keys are read from the row key built by GetHierarchicalKey; all
					// other keys are read as export keys from the row's value map.
					var row = keys.Select(key =>
						IsOpenRowKey(key) ? new MatrixValue(hierarchicalRowValue.Key.GetValue(key)) : hierarchicalRowValue.Value.GetValue(key)).ToList();
					// Rows in which every value is empty are dropped.
					if (row.Any(x => !string.IsNullOrEmpty(x.Value)))
					{
						// Each level of the row key gives one header: an empty value is shown as
						// the row item's label, and a set value is kept together with the row
						// item's ExtensionListName.
						var hierarchicalHeaders = hierarchicalRowValue.Key.Select(x => string.IsNullOrEmpty(x.Value) ? 
							new MatrixValue(TreeCellsIterator.FindById(table.Rows, x.Key).Label) 
							: new MatrixValue(
								x.Value, 
								TreeCellsIterator.FindById(table.Rows, x.Key).Constraint?.ExtensionListName)).ToList();
						concatenatedRows[hierarchicalHeaders] = row;
					}
				}
				// A Z group whose rows were all dropped still appears, with an empty list.
				result.TryAdd(columnValue.Key, concatenatedRows.ToList());
			}
			return result;
		}
	}
}
