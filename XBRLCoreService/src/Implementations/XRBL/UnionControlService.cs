/*
 * Builds union controls that link header items of ordinary tables to a register ("reestr") table,
 * with every table addressed by its role name. For each table whose role has reference arcs, each
 * UnionReference yields a UnionControl. The control holds the register table's open-row id and the
 * ids of the register columns named by the reference's concepts. Matching header items of the
 * source table receive the control's id in ReestrLinkId. After all tables are processed, ids that
 * already appear on a table's columns are removed from that table's rows. The given tables are
 * changed in place.
 */
using System.Collections.Concurrent;
using XBRLCoreDomain.Controls;
using XBRLCoreDomain.Table;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;
using XBRLCoreService.Scheduler;
using XBRLTaxonomy.Taxonomy.ReferenceMetadata;

namespace XBRLCoreService.Implementations.XRBL
{
    /// <inheritdoc/>
    public class UnionControlService : IUnionControlService
    {
        /// <inheritdoc/>
        public void CreateUnionControl(ConcurrentDictionary<string, TreeBasedTable> tables)
        {
            foreach (var table in tables)
            {
                // TaxonomyReader.Taxonomy is shared static state and must already be loaded;
                // tables whose role key has no reference arcs get no controls.
                if (TaxonomyReader.Taxonomy.ReferenceArcByRoles.TryGetValue(table.Key, out Dictionary<string, List<ReferenceElement>>? referenceArcAndReferenceElementByRoles))
                {
                    // Header items are collected once per table and reused for every union
                    // reference, so links added for one reference stay on the same items for the
                    // next.
                    var headerItems = TreeCellsIterator.GetAllHeaderItems(table.Value);

                    foreach (var referenceElements in referenceArcAndReferenceElementByRoles)
                    {
                        foreach (var unionReference in referenceElements.Value.OfType<UnionReference>())
                        {
                            UnionControl? unionControl = CreateUnionControl(tables, unionReference, headerItems);

                            if (unionControl != null)
                            {
                                // Concept links are set only when a control was built; this call
                                // also switches the control to ForceCombine if any header item
                                // matches.
                                SetSourceConceptHeaderItemsLink(headerItems, unionReference.LinkSourceConcepts, unionControl);
                                table.Value.UnionControls.Add(unionControl);
                            }
                        }
                    }
                }
            }

            // Runs after every table is linked, so all column-level ids are in place before rows
            // are pruned.
            DeleteReestrLinkRowsIdIfItsReestrLinkIdUsedInTheColumns(tables);
        }

        private UnionControl? CreateUnionControl(
            ConcurrentDictionary<string, TreeBasedTable> tables,
            UnionReference unionReference,
            IEnumerable<HeaderItem> headerItems)
        {
            // A reference whose register role is not among the given tables yields no control
            // rather than an error.
            if (!tables.TryGetValue(unionReference.ReestrRoleName, out TreeBasedTable? reestrTable))
            {
                return default;
            }

            // The open row is matched by aspect suffix over the register table's header items, and
            // the first match in iteration order wins.
            HeaderItem reestrOpenHeaderItem = TreeCellsIterator.GetAllHeaderItems(reestrTable)
                .FirstOrDefault(x => x.Concepts.Any(y => y.Aspect.EndsWith(unionReference.LinkReestrDimension)))!;

            var unionControl = new UnionControl(unionReference.ReestrRoleName)
            {
                ReestrOpenRowId = reestrOpenHeaderItem.Id
            };

            // Only register columns with a non-empty aspect are indexed; ToDictionary throws if
            // two columns share an aspect.
            var reestrHeaderItems = TreeCellsIterator.GetAllHeaderItems(reestrTable.Columns)
                .Where(x => !string.IsNullOrEmpty(x.Concept?.Aspect));
            var conceptkeyValuePairs = reestrHeaderItems.ToDictionary(x => x.Concept.Aspect, x => x.Id);

            // В разделе UnionReference указываются концепты именно для реестровой таблицы (внимание, UnionReference из-за FROM TO переворачивается).
            foreach (string reestrConcept in unionReference.Concepts)
            {
                // Every concept in the reference must name an existing register column; a single
                // unknown concept aborts the whole outer CreateUnionControl run with a
                // CacheException.
                if (conceptkeyValuePairs.TryGetValue(reestrConcept, out string? columnId))
                {
                    unionControl.ReestrColumnIds.Add(columnId);
                }
                else
                {
                    throw new CacheException(
                        System.Net.HttpStatusCode.UnsupportedMediaType,
                        $"В правиле объединения разделов для реестрового раздела ({unionReference.ReestrRoleName}) " +
                        $"указан концепт ({reestrConcept}) несуществующего столбца.");
                }
            }

            SetHeaderItemLink(headerItems, unionReference, unionControl);

            return unionControl;
        }

        private void SetHeaderItemLink(
            IEnumerable<HeaderItem> headerItems,
            UnionReference unionReference,
            UnionControl unionControl)
        {
            // Only the first header item whose aspect ends with the source dimension is linked; if
            // none matches, the control is still returned without that link.
            HeaderItem? headerWithRequiredConcept = headerItems.FirstOrDefault(x => x.Concepts.Any(y => y.Aspect.EndsWith(unionReference.LinkSourceDimension)));
            if (headerWithRequiredConcept != null)
            {
                headerWithRequiredConcept.ReestrLinkId.Add(unionControl.Id);
            }
        }

        private void SetSourceConceptHeaderItemsLink(
            IEnumerable<HeaderItem> headerItems,
            IEnumerable<string> linkSourceConcepts,
            UnionControl unionControl)
        {
            foreach (var item in headerItems)
            {
                // Items without a concept are skipped, and matching here is by exact aspect,
                // unlike the suffix match used for dimensions.
                if (item.Concept != null && linkSourceConcepts.Contains(item.Concept.Aspect))
                {
                    // One matching item is enough to force combining, because every match sets the
                    // same value.
                    unionControl.MergeType = MergeType.ForceCombine;
                    item.ReestrLinkId.Add(unionControl.Id);
                }
            }
        }

        private void DeleteReestrLinkRowsIdIfItsReestrLinkIdUsedInTheColumns(ConcurrentDictionary<string, TreeBasedTable> tables)
        {
            // The list is shared across tables but emptied after each table that filled it, so ids
            // from one table never prune the rows of another.
            var reestrLinkIds = new List<string>();
            foreach (var table in tables)
            {
                // Tables without union controls are skipped, so their rows keep whatever ids they
                // hold.
                if (table.Value.UnionControls.Count > 0)
                {
                    IEnumerable<HeaderItem> columns = TreeCellsIterator.GetAllHeaderItems(table.Value.Columns);
                    IEnumerable<HeaderItem> rows = TreeCellsIterator.GetAllHeaderItems(table.Value.Rows);
                    foreach (HeaderItem column in columns) 
                    { 
                        if (column.ReestrLinkId != null) { reestrLinkIds.AddRange(column.ReestrLinkId); }
                    }

                    if (reestrLinkIds.Count > 0)
                    {
                        foreach (HeaderItem row in rows)
                        {
                            foreach (string reestrLinId in reestrLinkIds)
                            {
                                // Example: if the columns hold id A and a row holds A and B, the
                                // row keeps only B; List.Remove drops only the first occurrence of
                                // A.
                                row.ReestrLinkId.Remove(reestrLinId);
                            }
                        }
                        reestrLinkIds.Clear();
                    }
                }
            }
        }
    }
}
