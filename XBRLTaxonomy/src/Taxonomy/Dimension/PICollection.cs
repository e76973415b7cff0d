/*
 * Caches primary items per link and decides whether a concept with a given set of dimension
 * members is dimensionally valid. GetPI builds a PrimaryItem, whose constructor calls back into
 * GetPI for every domain-member child. It records the item by link and concept and in a
 * per-concept list spanning links. CheckDimensionalyValid uses that list: a concept with no
 * primary item is accepted, and otherwise one primary item whose hypercubes all accept the members
 * is enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Коллекция первичных элементов
    /// </summary>
    public class PICollection
    {
        /// <summary>
        /// Every primary item built for a concept, one per link, in creation order.
        /// </summary>
        private readonly Dictionary<IConcept, List<PrimaryItem>> conceptToPiDict = new Dictionary<IConcept, List<PrimaryItem>>();
        public bool CheckDimensionalyValid(IConcept concept, IEnumerable<DimensionMember> members)
        {
            var items = FindPI(concept);

            // A concept never reached as a primary item has no hypercube rules, so any members
            // pass.
            if (items == null)
            {
                return true;
            }

            foreach (var item in items)
            {
                if (item.CheckHC(members))
                    return true;
            }

            return false;
        }
        private List<PrimaryItem> FindPI(IConcept concept)
        {
            if (!conceptToPiDict.TryGetValue(concept, out var pi))
            {
                return null;
            }

            return pi;
        }

        private readonly Dictionary<Link, Dictionary<IConcept, PrimaryItem>> linktoPiDict =
            new Dictionary<Link, Dictionary<IConcept, PrimaryItem>>();

        /// <summary>
        /// Concepts under construction per link; meeting one here again means a cycle of
        /// domain-member arcs.
        /// </summary>
        private readonly Dictionary<Link, HashSet<IConcept>> linkToBuildingDict =
            new Dictionary<Link, HashSet<IConcept>>();

        internal PrimaryItem GetPI(ITaxonomyXBRL taxonomy, Link link, IConcept concept)
        {
            if (linktoPiDict.TryGetValue(link, out var piByLink))
            {
                if (piByLink.TryGetValue(concept, out var pi))
                {
                    return pi;
                }
            }

            if (!linkToBuildingDict.TryGetValue(link, out var building))
            {
                building = new HashSet<IConcept>();
                linkToBuildingDict.Add(link, building);
            }

            if (!building.Add(concept))
            {
                throw new InvalidOperationException("Domain-member arcs lead back to a concept that is still being built in this link.");
            }

            PrimaryItem piItem;
            try
            {
                piItem = new PrimaryItem(taxonomy, this, link, concept);
            }
            finally
            {
                // Released in finally, so a failed build leaves nothing marked or cached.
                building.Remove(concept);
            }

            if (!linktoPiDict.TryGetValue(link, out var savedPiByLink))
            {
                savedPiByLink = new Dictionary<IConcept, PrimaryItem>();
                linktoPiDict.Add(link, savedPiByLink);
            }

            // Reading children that reach the same concept in this link throws above, before
            // it is cached.
            savedPiByLink.Add(concept, piItem);

            // The per-concept list gains each new item so CheckDimensionalyValid can try the
            // concept's items from every link.
            if (!conceptToPiDict.TryGetValue(concept, out var piItemByLink))
            {
                piItemByLink = new List<PrimaryItem>();
                conceptToPiDict.Add(concept, piItemByLink);
            }

            if (!piItemByLink.Contains(piItem))
            {
                piItemByLink.Add(piItem);
            }

            return piItem;
        }
    }
}
