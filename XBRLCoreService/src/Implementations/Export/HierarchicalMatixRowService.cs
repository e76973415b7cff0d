/*
 * Groups a report's facts into a nested map of export values for one table structure. The outer
 * key describes the Z-axis slice a fact belongs to, the middle key identifies its open row, and
 * the innermost map holds one value per template export key. CreateHierarchicalValues drives the
 * work: for each fact it resolves open member names, then for every template matched to the fact
 * it builds the cell, derives both keys, formats the value and resolves enum values. The
 * firstConcatenation flag is state shared between calls: once one call completes, later calls on
 * the same instance skip member-name resolution.
 */
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;
using XBRLCoreService.Interfaces.Export;
using System.Collections.Concurrent;
using XBRLCoreService.Providers;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Implementations.Report;
using XBRLTaxonomy.Utilities.Models;

namespace XBRLCoreService.Implementations.Export
{
	public class HierarchicalMatixRowService : IHierarchicalMatixRowService
	{
		/// <summary>
		/// Set to true at the end of CreateHierarchicalValues; while true, ReplaceGuidsIfNeed
		/// returns at once, so member names are resolved only in calls started before any call has
		/// finished.
		/// </summary>
		private bool firstConcatenation;

		private readonly IEnumFinderService enumFinderService;

		private readonly IOpenMatcherService openMatcherService;

		public HierarchicalMatixRowService(IOpenMatcherService openMatcherService, IEnumFinderService enumFinderService)
		{
			this.enumFinderService = enumFinderService;
			this.openMatcherService = openMatcherService;
		}

		/// <summary>
		/// Facts with no entry in table.UniDataTemplates contribute nothing; a fact with several
		/// templates writes one value per template.
		/// </summary>
		public ConcurrentDictionary<DictionaryKey<string, string>, Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>> CreateHierarchicalValues(TreeBasedTable table, XBRLCoreDomain.Report.Report report, string decimalSeparator = ".")
		{
			var rowValues = new ConcurrentDictionary<DictionaryKey<string, string>, Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>>();
			foreach (var fact in report.Data)
			{
				// Runs before the template lookup, so fact.Key already carries resolved member
				// names when it is matched and when the cell and keys are built from it.
				ReplaceGuidsIfNeed(report, fact.Key);
				if (table.UniDataTemplates.TryGetValue(fact.Key, out var templates))
				{
					foreach (var template in templates)
					{
						Cell cell = openMatcherService.CreateCell(table, fact.Key, template);
						DictionaryKey<string, string> hierarchicalZAxisKeys = GetHierarchicalZAxisKeys(table, fact.Key, template.Value, cell);
						// Without open rows every fact gets the same empty row key, so all values
						// of one Z slice land in a single row.
						DictionaryKey<string, string> hierarchicalKeys = (table.Constraint.HasOpenRows ? GetHierarchicalKey(table, cell.Row, new DictionaryKey<string, string>()) : new DictionaryKey<string, string>());
						Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>> rowValuesForColumns = rowValues.GetOrAdd(hierarchicalZAxisKeys, (DictionaryKey<string, string> _) => new Dictionary<DictionaryKey<string, string>, DictionatyWithDefaultValue<string, MatrixValue>>());
						if (!rowValuesForColumns.TryGetValue(hierarchicalKeys, out var hierarchicalRowValues))
						{
							// A new row's map is built with an empty MatrixValue as its default
							// value.
							hierarchicalRowValues = (rowValuesForColumns[hierarchicalKeys] = new DictionatyWithDefaultValue<string, MatrixValue>(new MatrixValue()));
						}
						string value = FormatValue(table, cell, fact.Value.Value, decimalSeparator);
						var matrixValue = enumFinderService.GetEnumValueIfNeed(report, table, cell, value);
						// When two facts reach the same Z key, row key and export key, the later
						// one overwrites the earlier.
						hierarchicalRowValues[template.Value.ExportKey] = matrixValue;
					}
				}
			}
			firstConcatenation = true;
			return rowValues;
		}

		/// <summary>
		/// Only decimal or monetary cells are rewritten, and only the separator character is
		/// swapped. For example, "1234.5" with "," becomes "1234,5", and "1234,5" with "." becomes
		/// "1234.5". Null or empty values pass through unchanged, and any separator other than ","
		/// is handled like ".".
		/// </summary>
		private static string FormatValue(TreeBasedTable table, Cell cell, string value, string decimalSeparator)
		{
			if (string.IsNullOrEmpty(value) || !IsDecimalOrMonetary(table, cell))
			{
				return value;
			}
			if (!(decimalSeparator == ","))
			{
				return value.Replace(',', '.');
			}
			return value.Replace('.', ',');
		}

		private static bool IsDecimalOrMonetary(TreeBasedTable table, Cell cell)
		{
			return HasDecimalType(table.Columns, cell.Column) || HasDecimalType(table.Rows, cell.Row);
		}

		/// <summary>
		/// Walks the coordinate and its Child chain and returns true at the first level whose
		/// header item, found by id, has a decimal or monetary input type; levels with no matching
		/// item or no input type are passed over, and a null coordinate gives false.
		/// </summary>
		private static bool HasDecimalType(IEnumerable<HeaderItem> headerItems, Coordinate coordinate)
		{
			while (coordinate != null)
			{
				CellType? inputType = TreeCellsIterator.FindById(headerItems, coordinate.Id)?.Constraint?.InputType;
				if (inputType.HasValue)
				{
					CellType valueOrDefault = inputType.GetValueOrDefault();
					if (valueOrDefault == CellType.DecimalCell || valueOrDefault == CellType.MonetaryCell)
					{
						return true;
					}
				}
				coordinate = coordinate.Child;
			}
			return false;
		}

		/// <summary>
		/// Rewrites in place each explicit member's name and each typed member's value through
		/// ResolveOpenValue, keyed by the member's dimension, so the change is visible through the
		/// fact key held in report.Data.
		/// </summary>
		private void ReplaceGuidsIfNeed(XBRLCoreDomain.Report.Report report, UniData uniData)
		{
			if (firstConcatenation)
			{
				return;
			}
			foreach (Member item in uniData.ExplicitMembers)
			{
				// A name with no entry in OpenDimensions is already the value and stays as it is.
				item.Value.Name = UpdateMatcherService.ResolveOpenValue(report, item.Dimension.ToString(), item.Value.Name);
			}
			foreach (TMember typedMember in uniData.TypedMembers)
			{
				typedMember.Value = UpdateMatcherService.ResolveOpenValue(report, typedMember.Dimension.ToString(), typedMember.Value);
			}
		}

		/// <summary>
		/// With no Z axes every fact gets the same one-entry key ("", ""), so the result has a
		/// single outer group; otherwise the walk reads a clone that carries user-entered values
		/// instead of the fact itself.
		/// </summary>
		private DictionaryKey<string, string> GetHierarchicalZAxisKeys(TreeBasedTable table, UniData fact, UniDataTemplate uniDataTemplate, Cell cell)
		{
			if (!table.ZAxies.Any())
			{
				DictionaryKey<string, string> result = new DictionaryKey<string, string>();
				result.Add(string.Empty, string.Empty);
				return result;
			}
			return GetHierarchicalZAxisKey(table, openMatcherService.CloneWithEnteredByUserValues(fact, uniDataTemplate), cell.ZAxis, new DictionaryKey<string, string>());
		}

		/// <summary>
		/// Adds at most one entry per coordinate level into the one dictionary passed down the
		/// Child chain, and returns that dictionary.
		/// </summary>
		private DictionaryKey<string, string> GetHierarchicalZAxisKey(TreeBasedTable table, UniData reportItemValue, Coordinate coordinate, DictionaryKey<string, string> hierarchicalZAxisKeys)
		{
			var zAxesItem = TreeCellsIterator.FindById(table.ZAxies, coordinate.Id);
			var value = coordinate.Value;
			if (zAxesItem.Constraint?.InputType == CellType.DateTimeCell)
			{
				hierarchicalZAxisKeys.Add("period", coordinate.Value);
			}
			else if (string.IsNullOrEmpty(coordinate.Value))
			{
				// With no coordinate value, the key is "Z:" plus the dimension name of the
				// explicit member bound to this header item, or "period" if none is bound, and the
				// value is the Z item's label.
				var member = reportItemValue.ExplicitMembers.FirstOrDefault((Member x) => x.HeaderItemId == coordinate.Id);
				hierarchicalZAxisKeys.Add((member != null) ? ("Z:" + member.Dimension.Name) : "period", zAxesItem.Label);
			}
			else
			{
				string enumId = zAxesItem.Constraint?.EnumId;
				if (enumId != null)
				{
					// For enum-constrained items the stored value is replaced by the label of the
					// enum item with that value.
					value = table.Enums[enumId].FirstOrDefault((EnumItem x) => x.Value == value).Label;
				}
				// A typed member bound to this header item takes precedence over an explicit one;
				// if neither exists, this level adds no entry.
				var tMember = reportItemValue.TypedMembers.FirstOrDefault((TMember x) => x.HeaderItemId == coordinate.Id);
				var member2 = tMember == null ? reportItemValue.ExplicitMembers.FirstOrDefault((Member x) => x.HeaderItemId == coordinate.Id) : null;
				string text = tMember?.Dimension.Name ?? member2?.Dimension.Name;
				if (text != null)
				{
					hierarchicalZAxisKeys.Add("Z:" + text, value);
				}
			}
			if (coordinate.Child != null)
			{
				return GetHierarchicalZAxisKey(table, reportItemValue, coordinate.Child, hierarchicalZAxisKeys);
			}
			return hierarchicalZAxisKeys;
		}

		/// <summary>
		/// Maps each level's coordinate id to its value, passed through GetOpenRowEnumValue, or to
		/// "" when the coordinate has no value, following the Child chain. The indexer is used, so
		/// a repeated id overwrites; the caller's dictionary is filled and returned.
		/// </summary>
		public DictionaryKey<string, string> GetHierarchicalKey(TreeBasedTable table, Coordinate coordinate, DictionaryKey<string, string> hierarchicalKeys, int level = 0)
		{
			if (!string.IsNullOrEmpty(coordinate.Value))
			{
				var value = coordinate.Value;
				value = enumFinderService.GetOpenRowEnumValue(table, value, coordinate.Id);
				hierarchicalKeys[coordinate.Id] = value;
			}
			else
			{
				hierarchicalKeys[coordinate.Id] = string.Empty;
			}
			if (coordinate.Child != null)
			{
				GetHierarchicalKey(table, coordinate.Child, hierarchicalKeys, level + 1);
			}
			return hierarchicalKeys;
		}
	}
}
