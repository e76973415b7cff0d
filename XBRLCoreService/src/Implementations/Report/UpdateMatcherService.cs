/*
 * Applies a batch of cell edits from a table view to a report's fact dictionary. Each fact key is
 * a UniData built from a table template plus the row, column and Z-axis coordinates of the edited
 * cell. Open-axis values live in report.OpenDimensions as a per-dimension map from a generated key
 * to the real text, and fact keys usually carry that generated key rather than the text. Update
 * runs in this order: it merges new open values, turns each cell into a key, matches the key
 * against stored keys by resolved real values, writes or removes the fact, and finally prunes open
 * values that no fact refers to. Matching is a linear scan over report.Data.Keys with ordinal
 * string comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Providers;

namespace XBRLCoreService.Implementations.Report
{
    public class UpdateMatcherService : IUpdateMatcherService
    {
        /// <summary>
        /// Mutates report in place, and the step order matters. Open values are merged before cells
        /// so that member names resolve against the new mappings. Removal candidates are checked
        /// only after every cell is applied, so that facts added or deleted in this same batch
        /// count.
        /// </summary>
        public void Update(UpdatedReport updatedReport, TreeBasedTable table, XBRLCoreDomain.Report.Report report)
        {
            // Candidates are pairs of header id and open key whose new value was empty. They are
            // not removed yet, because cells in this batch may still use them.
            var candidatesForRemovals = MergeOpenDimensions(report, updatedReport, table).ToList();

            foreach (var updatedCell in updatedReport.CellValues)
            {
                // A cell counts as a delete when its value object or its inner Value is null. An
                // empty string is not a delete here: it is stored, and
                // UpdaterService.CleanupEmptyFacts drops it afterwards.
                var isDelete = updatedCell.Value?.Value == null;
                // isDelete is passed down so that building the key for a removed fact never adds
                // new open-value entries.
                var uni = TransformCoordinateToUnidata(report, table, updatedCell.Key, isDelete);

                var existingKey = FindExistingKey(report, uni, isDelete);

                if (isDelete)
                {
                    if (existingKey != null)
                    {
                        // A delete with no matching stored key is ignored.
                        report.Data.Remove(existingKey);
                    }
                }
                else
                {
                    if (existingKey != null)
                    {
                        // Сохраняем dataType ячейки, во избежание проблем с дальнейшим обновлением
                        uni.CellDataType = existingKey.CellDataType;
                        // The old key is removed before the insert, so only one entry remains even
                        // when the new key differs from the stored one in how open values are
                        // written (generated key or real text).
                        report.Data.Remove(existingKey);
                    }
                    report.Data[uni] = updatedCell.Value;
                }
            }

            CheckAndRemoveCandidates(candidatesForRemovals, report, table);

            foreach (var ns in table.Namespaces)
            {
                report.Namespaces.TryAdd(ns.Key, ns.Value);
            }

            CleanupUnusedOpenDimensions(report);
        }

        /// <summary>
        /// Returns a stored key for the fact described by uniData, or null if there is none. An
        /// exact match on resolved values wins. Only deletes fall back to a shape match, because a
        /// delete key can keep raw text where no open value maps to it. If several keys qualify,
        /// the first in enumeration order is returned.
        /// </summary>
        private static UniData FindExistingKey(XBRLCoreDomain.Report.Report report, UniData uniData, bool isDelete)
        {
            var exactMatch = report.Data.Keys.FirstOrDefault(k => AreSameByRealValues(report, k, uniData));
            if (exactMatch != null)
            {
                return exactMatch;
            }

            if (isDelete)
            {
                // При delete — ищем по shape: concept + period + набор измерений,
                // но игнорируем значения открытых членов, чтобы найти старый UniData
                // даже вместе со временным открытым значением.
                return report.Data.Keys.FirstOrDefault(k => AreSameByShapeIgnoringOpenValues(k, uniData) && HaveSameClosedExplicitMembers(report, k, uniData));
            }

            return null;
        }

        /// <summary>
        /// True when every explicit member of left, outside the dimensions listed in
        /// report.OpenDimensions, has a member in right with the same dimension and name. Members
        /// of open dimensions are skipped. The check runs from left to right only; FindExistingKey
        /// pairs it with the shape check, which already requires equal sets of explicit dimensions.
        /// </summary>
        private static bool HaveSameClosedExplicitMembers(XBRLCoreDomain.Report.Report report, UniData left, UniData right)
        {
            foreach (var member in left.ExplicitMembers)
            {
                var dimension = member.Dimension.ToString();
                if (report.OpenDimensions.ContainsKey(dimension))
                {
                    continue;
                }

                if (!right.ExplicitMembers.Any(x => string.Equals(x.Dimension.ToString(), dimension, StringComparison.Ordinal) &&
                                                    string.Equals(x.Value.Name, member.Value.Name, StringComparison.Ordinal)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Сравнивает два UniData по концепции, периоду и набору измерений,
        /// игнорируя значения открытых членов.
        /// </summary>
        private static bool AreSameByShapeIgnoringOpenValues(UniData left, UniData right)
        {
            if (!string.Equals(left.Concept, right.Concept, StringComparison.Ordinal))
            {
                return false;
            }

            if (BuildPeriodKey(left.Period) != BuildPeriodKey(right.Period))
            {
                return false;
            }

            // Explicit dimensions are compared as sets of names only, so member values, open or
            // closed, play no part in this method.
            var leftExplicitDims = left.ExplicitMembers.Select(x => x.Dimension.ToString()).ToHashSet(StringComparer.Ordinal);
            var rightExplicitDims = right.ExplicitMembers.Select(x => x.Dimension.ToString()).ToHashSet(StringComparer.Ordinal);
            if (!leftExplicitDims.SetEquals(rightExplicitDims))
            {
                return false;
            }

            // Typed members are compared as "dimension|domain" strings, again ignoring values. Two
            // keys with the same typed dimension and domain but different entered values still
            // match.
            var leftTypedDims = left.TypedMembers.Select(x => $"{((Member)x).Dimension}|{x.Domain}").ToHashSet(StringComparer.Ordinal);
            var rightTypedDims = right.TypedMembers.Select(x => $"{((Member)x).Dimension}|{x.Domain}").ToHashSet(StringComparer.Ordinal);

            return leftTypedDims.SetEquals(rightTypedDims);
        }

        /// <summary>
        /// Полное сравнение по реальным значениям открытых осей — раскрывает
        /// случайные GUID/имена в реальные значения через OpenDimensions,
        /// затем применяет StringComparer.Ordinal.
        /// </summary>
        private static bool AreSameByRealValues(XBRLCoreDomain.Report.Report report, UniData left, UniData right)
        {
            if (left.Concept != right.Concept)
            {
                return false;
            }

            if (BuildPeriodKey(left.Period) != BuildPeriodKey(right.Period))
            {
                return false;
            }

            // Each explicit member maps its dimension to its resolved real value. With
            // OpenDimensions[D] = {"k1": "North"}, the values "k1" and "North" both resolve to
            // "North" and compare equal. ToDictionary throws if one key lists the same dimension
            // twice.
            var leftExplicit = left.ExplicitMembers.ToDictionary(
                x => x.Dimension.ToString(),
                x => ResolveOpenValue(report, x.Dimension.ToString(), x.Value.Name),
                StringComparer.Ordinal);
            var rightExplicit = right.ExplicitMembers.ToDictionary(
                x => x.Dimension.ToString(),
                x => ResolveOpenValue(report, x.Dimension.ToString(), x.Value.Name),
                StringComparer.Ordinal);

            // The count check plus the lookup loop below make the two maps equal as sets of pairs.
            if (leftExplicit.Count != rightExplicit.Count)
            {
                return false;
            }

            foreach (var pair in leftExplicit)
            {
                if (!rightExplicit.TryGetValue(pair.Key, out var rightValue))
                {
                    return false;
                }

                if (!string.Equals(pair.Value, rightValue, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            // Typed members are resolved the same way and keyed by dimension only; their domain is
            // not compared here.
            var leftTyped = left.TypedMembers.ToDictionary(
                x => ((Member)x).Dimension.ToString(),
                x => ResolveOpenValue(report, ((Member)x).Dimension.ToString(), x.Value),
                StringComparer.Ordinal);
            var rightTyped = right.TypedMembers.ToDictionary(
                x => ((Member)x).Dimension.ToString(),
                x => ResolveOpenValue(report, ((Member)x).Dimension.ToString(), x.Value),
                StringComparer.Ordinal);

            if (leftTyped.Count != rightTyped.Count)
            {
                return false;
            }

            foreach (var pair in leftTyped)
            {
                if (!rightTyped.TryGetValue(pair.Key, out var rightValue))
                {
                    return false;
                }

                if (!string.Equals(pair.Value, rightValue, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a generated open-value key into its real text through
        /// report.OpenDimensions[dimension]. Any value not found there, including one that is
        /// already real text, comes back unchanged.
        /// </summary>
        internal static string ResolveOpenValue(XBRLCoreDomain.Report.Report report, string dimension, string value)
        {
            if (report.OpenDimensions.TryGetValue(dimension, out var openValues) &&
                openValues.TryGetValue(value, out var realValue))
            {
                return realValue;
            }

            return value;
        }

        /// <summary>
        /// Two periods match only when instant, start and end all format identically with the
        /// round-trip "O" specifier. A null period yields an empty string, so two null periods
        /// match each other but never a set period.
        /// </summary>
        private static string BuildPeriodKey(XBRLCoreDomain.Period.PeriodInstance period)
        {
            if (period == null)
            {
                return string.Empty;
            }

            return $"{period.Instant:O}|{period.StartDate:O}|{period.EndDate:O}";
        }

        /// <summary>
        /// Removes every open value whose key no fact key refers to, either directly or through its
        /// real text. Dimensions left with no values are then dropped.
        /// </summary>
        private static void CleanupUnusedOpenDimensions(XBRLCoreDomain.Report.Report report)
        {
            var usedGuidsByDimension = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (var key in report.Data.Keys)
            {
                foreach (var typed in key.TypedMembers)
                {
                    AddUsedOpenValue(report, usedGuidsByDimension, ((Member)typed).Dimension.ToString(), typed.Value);
                }

                foreach (var explicitMember in key.ExplicitMembers)
                {
                    AddUsedOpenValue(report, usedGuidsByDimension, explicitMember.Dimension.ToString(), explicitMember.Value.Name);
                }
            }

            // ToList snapshots the keys, because entries are removed from these same dictionaries
            // inside the loop.
            foreach (var dimension in report.OpenDimensions.Keys.ToList())
            {
                var openValues = report.OpenDimensions[dimension];
                foreach (var value in openValues.Keys.ToList())
                {
                    // A dimension with no recorded usage loses all its values.
                    if (!usedGuidsByDimension.TryGetValue(dimension, out var usedGuids) ||
                        !usedGuids.Contains(value))
                    {
                        openValues.Remove(value);
                    }
                }

                if (openValues.Count == 0)
                {
                    report.OpenDimensions.Remove(dimension);
                }
            }
        }

        /// <summary>
        /// Marks value as used for dimension, plus every generated key in that dimension whose real
        /// text equals value. A fact holding "North" with OpenDimensions[D] = {"k1": "North"} marks
        /// both "North" and "k1", so "k1" survives cleanup. An empty dimension or value is ignored.
        /// </summary>
        private static void AddUsedOpenValue(XBRLCoreDomain.Report.Report report, Dictionary<string, HashSet<string>> usedGuidsByDimension, string dimension, string value)
        {
            if (string.IsNullOrEmpty(dimension) || string.IsNullOrEmpty(value))
            {
                return;
            }

            if (!usedGuidsByDimension.TryGetValue(dimension, out var usedGuids))
            {
                usedGuids = new HashSet<string>(StringComparer.Ordinal);
                usedGuidsByDimension[dimension] = usedGuids;
            }

            usedGuids.Add(value);

            if (report.OpenDimensions.TryGetValue(dimension, out var openValues))
            {
                foreach (var pair in openValues)
                {
                    if (string.Equals(pair.Value, value, StringComparison.Ordinal))
                    {
                        usedGuids.Add(pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new key for cell. The deepest ids of the row, column and optional Z coordinate
        /// select a template, which is copied and then filled from each axis.
        /// </summary>
        private UniData TransformCoordinateToUnidata(XBRLCoreDomain.Report.Report report, TreeBasedTable table, Cell cell, bool isDelete)
        {
            var columnChildId = GetChildId(cell.Column);
            var rowChildId = GetChildId(cell.Row);
            var zChildId = cell.ZAxis != null ? GetChildId(cell.ZAxis) : string.Empty;

            // The template lookup key is "row$column$z", built from leaf ids. z is empty when the
            // cell has no Z axis, giving for example "r5$c2$". A missing template raises a
            // ReportException with Conflict.
            if (!table.UniDataTemplates.Values.TryGetValue($"{rowChildId}${columnChildId}${zChildId}", out UniDataTemplate unidataTemplate))
            {
                throw new ReportException(HttpStatusCode.Conflict, $"Не найден UniDataTemplate для строки {rowChildId}, столбца {columnChildId} и Z-оси {zChildId}");
            }

            // The template is copied so that it is not changed, because the filling below mutates
            // members and clears their HeaderItemId.
            var result = new UniData((UniData)unidataTemplate);

            // Rows are applied first, then columns, then Z axes. If more than one axis carries a
            // period, the later one wins.
            SetUnidataValues(report, result, table.Rows, cell.Row, table.Enums, isDelete);
            SetUnidataValues(report, result, table.Columns, cell.Column, table.Enums, isDelete);
            SetUnidataValues(report, result, table.ZAxies, cell.ZAxis, table.Enums, isDelete);

            return result;
        }

        /// <summary>
        /// Walks coordinate and its Child chain recursively, one header per level. A null
        /// coordinate ends the walk, which also covers a cell without a Z axis.
        /// </summary>
        private void SetUnidataValues(
            XBRLCoreDomain.Report.Report report,
            UniData uniData,
            IEnumerable<HeaderItem> headersSource,
            Coordinate coordinate,
            Dictionary<string, IList<EnumItem>> enums,
            bool isDelete)
        {
            if (coordinate == null)
            {
                return;
            }

            var headerItem = TreeCellsIterator.FindById(headersSource, coordinate.Id);
            // When no header item has this id, headerItem is null and the coordinate is treated as
            // a member rather than a period.
            if (headerItem?.Constraint?.InputType == CellType.Period)
            {
                InitPeriod(uniData, coordinate);
            }
            else
            {
                // Only the first typed member bound to this header is filled. Clearing its
                // HeaderItemId afterwards stops it from matching any later coordinate.
                var typedMember = uniData.TypedMembers.FirstOrDefault(x => ((Member)x).HeaderItemId == coordinate.Id);
                if (typedMember != null)
                {
                    typedMember.Value = coordinate.Value;
                    ((Member)typedMember).HeaderItemId = null;
                }
                else
                {
                    // ToList gathers the matches before the loop clears HeaderItemId, which the
                    // Where filter reads.
                    foreach (var explicitMember in uniData.ExplicitMembers.Where(x => x.HeaderItemId == coordinate.Id).ToList())
                    {
                        explicitMember.HeaderItemId = null;

                        if (headerItem?.IsOpenNode == true && !string.IsNullOrEmpty(coordinate.Value))
                        {
                            // Для открытого узла со значением значение координаты записывается напрямую.
                            explicitMember.Value.Name = coordinate.Value;
                        }
                        else
                        {
                            // In every other case the member's current name is swapped for its
                            // generated open-value key.
                            ProcessExplicitMember(report, explicitMember, isDelete);
                        }
                    }
                }
            }

            SetUnidataValues(report, uniData, headersSource, coordinate.Child, enums, isDelete);
        }

        /// <summary>
        /// Replaces the member's real text with its generated key from report.OpenDimensions. On
        /// update, a missing dimension map is created, and unseen text gets a new GUID key: "North"
        /// with an empty map becomes {"&lt;guid&gt;": "North"}, and the name becomes that GUID. On
        /// delete nothing is created; the name is swapped only if a mapping already exists.
        /// </summary>
        private void ProcessExplicitMember(XBRLCoreDomain.Report.Report report, Member member, bool isDelete)
        {
            if (!report.OpenDimensions.TryGetValue(member.Dimension.ToString(), out var openValues))
            {
                if (isDelete)
                {
                    return;
                }

                openValues = new Dictionary<string, string>();
                report.OpenDimensions.Add(member.Dimension.ToString(), openValues);
            }

            var openValuePairs = openValues.FirstOrDefault(x => x.Value == member.Value.Name);
            // FirstOrDefault returns a pair with null key and value when nothing matches. A stored
            // entry cannot have a null key, so comparing to default detects "not found".
            if (!openValuePairs.Equals(default(KeyValuePair<string, string>)))
            {
                member.Value.Name = openValuePairs.Key;
            }
            else if (!isDelete)
            {
                var openValueGuid = Guid.NewGuid().ToString();
                openValues[openValueGuid] = new string(member.Value.Name);
                member.Value.Name = openValueGuid;
            }
        }

        /// <summary>
        /// Получить идентефикатор самого минимального дочернего элемента
        /// </summary>
        private string GetChildId(Coordinate coordinate)
        {
            // The loop dereferences coordinate without a null check, so the caller supplies row
            // and column and guards only the Z axis.
            while (coordinate.Child != null)
            {
                coordinate = coordinate.Child;
            }

            return coordinate.Id;
        }

        /// <summary>
        /// The period text holds one value, or two separated by "@". One part uses the
        /// single-argument PeriodInstance, two parts give the first and second, and further parts
        /// are ignored. An empty string, or one of only "@", yields no parts, and periods[0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void InitPeriod(UniData uniData, Coordinate coordinate)
        {
            var periods = coordinate.Value.Split("@", StringSplitOptions.RemoveEmptyEntries);
            uniData.Period = periods.Length == 1 ? new XBRLCoreDomain.Period.PeriodInstance(periods[0]) : new XBRLCoreDomain.Period.PeriodInstance(periods[0], periods[1]);
        }

        /// <summary>
        /// Обновление словаря открытых измерений отчета
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> MergeOpenDimensions(XBRLCoreDomain.Report.Report report, UpdatedReport updatedReport, TreeBasedTable table)
        {
            var candidatesForRemovals = new List<KeyValuePair<string, string>>();
            // With no open values in the request, nothing is merged and there are no candidates.
            if (updatedReport.UpdatedOpenValues == null)
            {
                return candidatesForRemovals;
            }

            var collection = updatedReport.UpdatedOpenValues;
            foreach (var updatedOpenValue in collection)
            {
                string dimension;
                // Header ids not registered in HeaderIdsWithOpenMembers are skipped without error.
                if (table.HeaderIdsWithOpenMembers.TryGetValue(updatedOpenValue.Key, out dimension))
                {
                    // The header is searched in rows, then columns, then Z axes. It may be null,
                    // in which case CheckOpenValue does no validation.
                    var headerItem = TreeCellsIterator.FindById(table.Rows, updatedOpenValue.Key) ?? TreeCellsIterator.FindById(table.Columns, updatedOpenValue.Key) ?? TreeCellsIterator.FindById(table.ZAxies, updatedOpenValue.Key);
                    foreach (var pair in updatedOpenValue.Value)
                    {
                        // An empty value means the open value is being cleared, so it is only
                        // recorded as a candidate here.
                        if (string.IsNullOrEmpty(pair.Value))
                        {
                            candidatesForRemovals.Add(new KeyValuePair<string, string>(updatedOpenValue.Key, pair.Key));
                            continue;
                        }

                        string existingOpenValue;
                        // Validation runs only when the value is new or differs from the stored
                        // text, so an unchanged value is accepted without a check.
                        if (!report.OpenDimensions.TryGetValue(dimension, out var openValues) || !openValues.TryGetValue(pair.Key, out existingOpenValue) || !string.Equals(existingOpenValue, pair.Value, StringComparison.Ordinal))
                        {
                            CheckOpenValue(headerItem, pair.Value, table.Enums);
                        }

                        if (!report.OpenDimensions.TryGetValue(dimension, out var mergedOpenValues))
                        {
                            mergedOpenValues = new Dictionary<string, string>();
                            report.OpenDimensions[dimension] = mergedOpenValues;
                        }

                        // Assigning to an existing key replaces its text, which changes the
                        // resolved value of every fact holding that key.
                        mergedOpenValues[pair.Key] = pair.Value;
                    }
                }
            }

            return candidatesForRemovals;
        }

        /// <summary>
        /// Проверка значения открытой оси
        /// </summary>
        private void CheckOpenValue(HeaderItem headerItem, string updatedOpenValue, Dictionary<string, IList<EnumItem>> enums)
        {
            // Throws only when the header has an enum constraint, that enum exists in enums, and
            // none of its items has exactly this Value. A header with no constraint, or an enum id
            // missing from enums, passes.
            if (headerItem?.Constraint != null && !string.IsNullOrEmpty(headerItem.Constraint.EnumId) && enums.TryGetValue(headerItem.Constraint.EnumId, out var enumItems) && !enumItems.Any(x => x.Value == updatedOpenValue))
            {
                throw new CacheException(HttpStatusCode.NotFound, "Ошибка при заполнении наименования открытой оси. Значение '" + updatedOpenValue + "' отсутствует в словаре " + headerItem.Constraint.EnumId);
            }
        }

        /// <summary>
        /// Removes a candidate open key from its dimension only when no fact key holds it. A fact
        /// counts if it has the key as a typed value or explicit member name in any dimension.
        /// </summary>
        private void CheckAndRemoveCandidates(IEnumerable<KeyValuePair<string, string>> candidatesForRemovals, XBRLCoreDomain.Report.Report report, TreeBasedTable table)
        {
            foreach (var candidate in candidatesForRemovals)
            {
                string dimension;
                if (!table.HeaderIdsWithOpenMembers.TryGetValue(candidate.Key, out dimension))
                {
                    continue;
                }

                var isUsedOpenValue = report.Data.Any(x => x.Key.TypedMembers.Any(m => string.Equals(m.Value, candidate.Value, StringComparison.Ordinal)) || x.Key.ExplicitMembers.Any(m => string.Equals(m.Value.Name, candidate.Value, StringComparison.Ordinal)));
                if (!isUsedOpenValue)
                {
                    if (report.OpenDimensions.TryGetValue(dimension, out var openValues))
                    {
                        openValues.Remove(candidate.Value);
                    }
                }
            }
        }
    }
}
