/*
 * Merges one XBRL report into another: namespaces and context period first, then facts, with units
 * handled by a separate public call. Fact keys are UniData whose open dimension members hold GUIDs
 * local to each report. ImportData swaps those GUIDs for their values from each report's
 * OpenDimensions, so facts from both reports compare by meaning, merges them, and then writes
 * target GUIDs back. Two lookup tables, one by full open context and one by row coordinate, decide
 * which target GUIDs an imported fact reuses. Values with no match are added to the target's
 * OpenDimensions, and the target report is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Template;
using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.Report;
using XBRLInstance;
using XBRLCoreService.Providers;
using XBRLCoreService.UnitsStore;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Period;

namespace XBRLCoreService.Implementations.Report
{
    /// <summary>
    /// Holds no state of its own; every call works on the reports passed in.
    /// </summary>
    public class ImportContentService : IImportContentService
    {
        /// <summary>
        /// Returns ImportData's count of imported facts that passed the belonging check, including
        /// ones whose key already exists and which are left unchanged when Rewrite is off.
        /// </summary>
        public Int32 ImportReportContent(XBRLCoreDomain.Report.Report report, XBRLCoreDomain.Report.Report importedReport, ImportDto importDTO,
            List<TreeBasedTable> tables)
        {
            // Namespaces and context period must go first, because period replacement in
            // ImportData reads report.ContextPeriod, which with Rewrite may just have been taken
            // from the imported report.
            ImportNamespaces(report, importedReport, importDTO.Rewrite);
            return ImportData(report, importedReport, importDTO, tables);
        }

        private void ImportNamespaces(XBRLCoreDomain.Report.Report report, XBRLCoreDomain.Report.Report importedReport, bool rewrite)
        {
            // A null imported period leaves the target's period as it is, even with rewrite.
            if (rewrite && importedReport.ContextPeriod != null)
                report.ContextPeriod = importedReport.ContextPeriod;

            foreach (var nsp in importedReport.Namespaces)
            {
                // With rewrite, imported entries overwrite same-keyed target namespaces; otherwise
                // target entries win and only new prefixes are added.
                if (rewrite)
                    report.Namespaces[nsp.Key] = nsp.Value;
                else
                    report.Namespaces.TryAdd(nsp.Key, nsp.Value);
            }
        }

        /// <summary>
        /// Merges the facts of the imported report into the target report.
        /// Facts are compared by their open dimension values instead of the
        /// report-local GUIDs.  An imported fact reuses the open member GUIDs
        /// of a target fact with the same open context; otherwise it reuses
        /// the row dimension GUIDs of a target fact on the same row
        /// coordinate; otherwise its open values are created in the target.
        /// </summary>
        private Int32 ImportData(XBRLCoreDomain.Report.Report report, XBRLCoreDomain.Report.Report importedReport, ImportDto importDTO,
            List<TreeBasedTable> tables)
        {
            var dataAddedCount = 0;

            // Without tables, the row dimensions are those present on every target fact, e.g.
            // facts with {A,B} and {A,C} give {A}; GetRowDimensionKeys uses the same fallback when
            // no header resolves.
            var rowDimensionKeys = tables.Count > 0
                ? GetRowDimensionKeys(report, tables)
                : GetDimensionsPresentedInEveryFact(report.Data.Keys);

            // Open member references of known facts, by full open context and
            // by row coordinate (row dimensions only).
            var refsByContextKey = new Dictionary<string, List<OpenGuidRef>>(StringComparer.Ordinal);
            // Both tables are filled with TryAdd, so when several facts share a key, the first
            // fact seen supplies the refs.
            var rowRefsByCoordinateKey = new Dictionary<string, List<OpenGuidRef>>(StringComparer.Ordinal);
            // fact keyed by open values -> (value, GUID references to restore)
            var facts = new Dictionary<UniData, (CellValue, List<OpenGuidRef>)>();

            // Each target fact is stored under its value-based key, together with the refs needed
            // to put its GUIDs back at the end.
            foreach (var targetFact in report.Data)
            {
                var key = new UniData(targetFact.Key);
                var refs = ReplaceGuidByValueAndReturnRefs(report, key);
                facts.Add(key, (targetFact.Value, refs));

                var contextKey = BuildOpenContextKey(key);
                refsByContextKey.TryAdd(contextKey, refs);

                var coordinateKey = BuildOpenCoordinateKey(key, rowDimensionKeys);
                // Only the refs of row dimensions are kept for the coordinate table, so a later
                // match on the row reuses just those GUIDs.
                var rowRefs = refs.Where(x => rowDimensionKeys.Contains(x.Dimension)).ToList();
                rowRefsByCoordinateKey.TryAdd(coordinateKey, rowRefs);
            }

            foreach (var importedFact in importedReport.Data)
            {
                var semanticKey = new UniData(importedFact.Key);

                // Periods are replaced before any matching, so a moved fact is compared with
                // target facts in the target's period.
                ReplacePeriodsIfNeed(report, semanticKey, importDTO.ReplacePeriods);

                // The imported GUIDs are looked up in the imported report's own OpenDimensions,
                // because they mean nothing in the target; a value with no entry there is kept
                // as it is.
                var openRefs = ReplaceGuidByValueAndReturnRefs(importedReport, semanticKey);

                // The check uses the value-based key with the period already replaced; a fact that
                // matches no table template is skipped and not counted.
                if (importDTO.CheckBelonging && !tables.Any(x => x.UniDataTemplates.TryGetValue(semanticKey, out _)))
                    continue;

                // Counted before the duplicate decision, so facts dropped by the TryAdd below are
                // counted too.
                dataAddedCount++;

                // Rewrite keeps the target fact's GUID refs and replaces only its value.
                if (importDTO.Rewrite && facts.TryGetValue(semanticKey, out var existing))
                {
                    facts[semanticKey] = (importedFact.Value, existing.Item2);
                    continue;
                }

                var factContextKey = BuildOpenContextKey(semanticKey);
                var factCoordinateKey = BuildOpenCoordinateKey(semanticKey, rowDimensionKeys);

                List<OpenGuidRef> factRefs;
                // Example: an imported fact with row R=BankX and column C=EUR reuses all refs of a
                // target fact with exactly R=BankX, C=EUR and the same period; failing that, the R
                // GUID of a fact with R=BankX and the same period, with C ensured separately;
                // failing both, R and C are both ensured.
                if (refsByContextKey.TryGetValue(factContextKey, out var contextRefs))
                {
                    factRefs = contextRefs;
                }
                else if (rowRefsByCoordinateKey.TryGetValue(factCoordinateKey, out var coordinateRefs))
                {
                    // Non-row members are resolved against the target, adding any value it lacks.
                    var otherRefs = openRefs.Where(x => !rowDimensionKeys.Contains(x.Dimension)).ToList();
                    var ensuredRefs = EnsureOpenValues(report, otherRefs);
                    factRefs = coordinateRefs.Concat(ensuredRefs).ToList();
                }
                else
                {
                    // openRefs still carry the imported report's GUIDs, which EnsureOpenValues
                    // keeps only when they are free in the target.
                    factRefs = EnsureOpenValues(report, openRefs);
                }

                // TryAdd fails only when the key exists and Rewrite is off; the target fact then
                // stays, but values already added to OpenDimensions above remain.
                if (facts.TryAdd(semanticKey, (importedFact.Value, factRefs)))
                {
                    // Registering the new fact lets later imported facts with the same context or
                    // row reuse these GUIDs instead of creating more entries.
                    refsByContextKey.TryAdd(factContextKey, factRefs);
                    var factRowRefs = factRefs.Where(x => rowDimensionKeys.Contains(x.Dimension)).ToList();
                    rowRefsByCoordinateKey.TryAdd(factCoordinateKey, factRowRefs);
                }
            }

            // Build the final target data.
            var newData = new Dictionary<UniData, CellValue>();

            foreach (var valueKv in facts)
            {
                var semanticKey = new UniData(valueKv.Key);
                // The value-based key's members are set back to GUIDs before the key enters the
                // new data.
                RestoreOpenValuesGuids(semanticKey, valueKv.Value.Item2);
                newData.Add(semanticKey, valueKv.Value.Item1);
            }

            // The whole Data dictionary is replaced, so only facts held in the merge map survive.
            report.Data = newData;

            return dataAddedCount;
        }

        /// <summary>
        /// Every typed and explicit member plus the period, sorted ordinally so member order does
        /// not matter; typed D1, domain X, value a and explicit D2=m give "E|D2=m|T|D1|X=a|P|"
        /// followed by the period key.
        /// </summary>
        private static string BuildOpenContextKey(UniData uniData)
        {
            var members = uniData.TypedMembers
                .Select(x => $"T|{x.Dimension}|{x.Domain}={x.Value}")
                .Concat(uniData.ExplicitMembers.Select(x => $"E|{x.Dimension}={x.Value.Name}"))
                .OrderBy(x => x, StringComparer.Ordinal);

            return string.Join("|", members) + "|P|" + BuildPeriodKey(uniData.Period);
        }

        /// <summary>
        /// Only row dimensions count here, and typed domains are left out; with no row dimensions
        /// the key reduces to the period part, so all facts in one period share a coordinate.
        /// </summary>
        private static string BuildOpenCoordinateKey(UniData uniData, ISet<string> rowDimensionKeys)
        {
            var typedMembers = uniData.TypedMembers
                .Where(x => rowDimensionKeys.Contains(x.Dimension.ToString()))
                .Select(x => $"T|{x.Dimension}={x.Value}")
                .OrderBy(x => x, StringComparer.Ordinal);

            var explicitMembers = uniData.ExplicitMembers
                .Where(x => rowDimensionKeys.Contains(x.Dimension.ToString()))
                .Select(x => $"E|{x.Dimension}={x.Value.Name}")
                .OrderBy(x => x, StringComparer.Ordinal);

            return string.Join("|", typedMembers.Concat(explicitMembers)) + "|P|" + BuildPeriodKey(uniData.Period);
        }

        /// <summary>
        /// A null period gives an empty part; otherwise the round-trip "O" format of all three
        /// dates, so unused fields print as the default date and instants never collide with
        /// durations.
        /// </summary>
        private static string BuildPeriodKey(PeriodInstance period)
        {
            if (period == null)
                return string.Empty;

            return $"{period.Instant:O}|{period.StartDate:O}|{period.EndDate:O}";
        }

        /// <summary>
        /// Rewrites each member of uniData in place from GUID to value, using the given report's
        /// OpenDimensions, and returns one ref per member holding dimension, old GUID and value.
        /// </summary>
        private static List<OpenGuidRef> ReplaceGuidByValueAndReturnRefs(XBRLCoreDomain.Report.Report report, UniData uniData)
        {
            var refs = new List<OpenGuidRef>();

            foreach (var typedMember in uniData.TypedMembers)
            {
                var dimension = typedMember.Dimension.ToString();
                var guid = typedMember.Value;
                // A value with no id in OpenDimensions is that value already.
                var value = UpdateMatcherService.ResolveOpenValue(report, dimension, guid);
                refs.Add(new OpenGuidRef(dimension, guid, value));
                typedMember.Value = value;
            }

            foreach (var explicitMember in uniData.ExplicitMembers)
            {
                var dimension = explicitMember.Dimension.ToString();
                var guid = explicitMember.Value.Name;
                var value = UpdateMatcherService.ResolveOpenValue(report, dimension, guid);
                refs.Add(new OpenGuidRef(dimension, guid, value));
                explicitMember.Value.Name = value;
            }

            return refs;
        }

        /// <summary>
        /// Returns refs whose GUIDs exist in the target's OpenDimensions, creating missing
        /// dimensions and values; refs with an empty dimension are dropped.
        /// </summary>
        private static List<OpenGuidRef> EnsureOpenValues(XBRLCoreDomain.Report.Report report, IReadOnlyCollection<OpenGuidRef> refs)
        {
            var result = new List<OpenGuidRef>(refs.Count);

            foreach (var openRef in refs)
            {
                if (string.IsNullOrEmpty(openRef.Dimension))
                    continue;

                if (!report.OpenDimensions.TryGetValue(openRef.Dimension, out var values))
                {
                    values = new Dictionary<string, string>();
                    report.OpenDimensions[openRef.Dimension] = values;
                }

                var existing = values.FirstOrDefault(x => string.Equals(x.Value, openRef.Value, StringComparison.Ordinal));
                // FirstOrDefault yields the default pair when no stored value matches, so this
                // tells a reused GUID from a new one; the first matching entry wins when a value
                // is stored twice.
                if (!existing.Equals(default(KeyValuePair<string, string>)))
                {
                    result.Add(openRef with { Guid = existing.Key });
                }
                else
                {
                    // The imported GUID is kept only when unused in the target; a colliding GUID
                    // is replaced by a new one, so it never overwrites another value and the ref
                    // carries the GUID actually stored.
                    var guid = openRef.Guid;
                    while (values.ContainsKey(guid))
                        guid = Guid.NewGuid().ToString();
                    values[guid] = openRef.Value;

                    result.Add(openRef with { Guid = guid });
                }
            }

            return result;
        }

        /// <summary>
        /// Members whose dimension has no ref keep their current value; when several refs share a
        /// dimension, the first ref's GUID is used.
        /// </summary>
        private static void RestoreOpenValuesGuids(UniData uniData, IReadOnlyCollection<OpenGuidRef> refs)
        {
            var guidsByDimension = refs
                .GroupBy(x => x.Dimension)
                .ToDictionary(x => x.Key, x => x.First().Guid, StringComparer.Ordinal);

            foreach (var typedMember in uniData.TypedMembers)
            {
                if (guidsByDimension.TryGetValue(typedMember.Dimension.ToString(), out var guid))
                    typedMember.Value = guid;
            }

            foreach (var explicitMember in uniData.ExplicitMembers)
            {
                if (guidsByDimension.TryGetValue(explicitMember.Dimension.ToString(), out var guid))
                    explicitMember.Value.Name = guid;
            }
        }

        private static HashSet<string> GetRowDimensionKeys(XBRLCoreDomain.Report.Report report, IReadOnlyCollection<TreeBasedTable> tables)
        {
            var keys = new HashSet<string>(StringComparer.Ordinal);

            foreach (var table in tables)
            {
                // Header items at every level are scanned, and only those whose constraint has an
                // EnumId add a dimension.
                foreach (var headerItem in TreeCellsIterator.GetAllHeaderItems(table.Rows ?? Enumerable.Empty<HeaderItem>()))
                {
                    var enumId = headerItem.Constraint?.EnumId;
                    if (string.IsNullOrEmpty(enumId))
                        continue;

                    var dimensionKey = ResolveDimensionKey(report, enumId);
                    if (!string.IsNullOrEmpty(dimensionKey))
                        keys.Add(dimensionKey);
                }
            }

            if (keys.Count != 0)
                return keys;

            return GetDimensionsPresentedInEveryFact(report.Data.Keys);
        }

        /// <summary>
        /// With enumId XYZ, an OpenDimensions key ending "#XYZ" or "#dim-int:XYZ" is used; failing
        /// that, the namespace bound to "dim-int" plus "#XYZ"; failing that, the bare enumId.
        /// </summary>
        private static string ResolveDimensionKey(XBRLCoreDomain.Report.Report report, string enumId)
        {
            var dimensionKey = report.OpenDimensions.Keys.FirstOrDefault(x =>
                x.EndsWith("#" + enumId, StringComparison.Ordinal) ||
                x.EndsWith("#dim-int:" + enumId, StringComparison.Ordinal));

            if (!string.IsNullOrEmpty(dimensionKey))
                return dimensionKey;

            if (report.Namespaces.TryGetValue("dim-int", out var dimNamespace))
                return dimNamespace + "#" + enumId;

            return enumId;
        }

        /// <summary>
        /// Intersects the dimension sets of all keys; no keys give an empty set.
        /// </summary>
        private static HashSet<string> GetDimensionsPresentedInEveryFact(IEnumerable<UniData> dataKeys)
        {
            var dimensionSets = dataKeys
                .Select(x => x.TypedMembers.Select(t => t.Dimension.ToString())
                    .Concat(x.ExplicitMembers.Select(e => e.Dimension.ToString()))
                    .ToHashSet(StringComparer.Ordinal))
                .ToList();

            if (dimensionSets.Count == 0)
                return new HashSet<string>(StringComparer.Ordinal);

            var result = new HashSet<string>(dimensionSets[0], StringComparer.Ordinal);
            foreach (var dimensions in dimensionSets.Skip(1))
                result.IntersectWith(dimensions);

            return result;
        }

        /// <summary>
        /// Only period fields the fact already sets are replaced, so an instant fact stays an
        /// instant; a duration moves only when both its dates and both target dates are present.
        /// DateTime.Parse uses the current culture.
        /// </summary>
        private void ReplacePeriodsIfNeed(XBRLCoreDomain.Report.Report report, UniData unidata, bool replacePeriods)
        {
            if (!replacePeriods || report.ContextPeriod == null)
                return;

            if (!string.IsNullOrEmpty(report.ContextPeriod.Instant) && unidata.Period.Instant != default(DateTime))
                unidata.Period.Instant = DateTime.Parse(report.ContextPeriod.Instant);

            if (!string.IsNullOrEmpty(report.ContextPeriod.DurationStart) && unidata.Period.StartDate != default(DateTime)
                && !string.IsNullOrEmpty(report.ContextPeriod.DurationEnd) && unidata.Period.EndDate != default(DateTime))
            {
                unidata.Period.StartDate = DateTime.Parse(report.ContextPeriod.DurationStart);
                unidata.Period.EndDate = DateTime.Parse(report.ContextPeriod.DurationEnd);
            }
        }

        /// <summary>
        /// Units found in UnitsLoader.AllUnits are skipped, so only units outside it reach
        /// report.Units; rewrite works as for namespaces.
        /// </summary>
        public void ImportUnits(XBRLCoreDomain.Report.Report report, Dictionary<string, string> units, bool rewrite)
        {
            foreach (var unit in units)
            {
                if (UnitsLoader.AllUnits.TryGetValue(unit.Key, out _))
                    continue;

                if (rewrite)
                    report.Units[unit.Key] = unit.Value;
                else
                    report.Units.TryAdd(unit.Key, unit.Value);
            }
        }

        /// <summary>
        /// EnsureOpenValues uses with-expressions on this record to swap in the GUID stored in the
        /// target.
        /// </summary>
        private sealed record OpenGuidRef(string Dimension, string Guid, string Value);
    }
}
