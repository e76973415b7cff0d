/*
 * Expands a concept relationship node into a tree of concept nodes. The constructor turns the
 * formula axis into three flags (keep the source, start from its siblings, descend recursively)
 * and builds a Network over the chosen link role and arcrole. It then resolves the relationship
 * sources, with xfi:root standing for every root of that network. Each starting concept either
 * becomes a ConceptNode or has its children attached straight under this node, and Expand walks
 * children depth-first within the generations limit.
 */
using System.Xml;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;
using XBRLTaxonomy.XML.xbrl_org_2014_table;

namespace XBRLTaxonomy.Taxonomy.Table;

/// <summary>
/// Релационный структурный нод по связям концептов: раскрывается в дерево нодов концептов
/// </summary>
public class ConceptRelationshipNode : RelationshipNode
{
    private const string XfiNamespace = "http://www.xbrl.org/2008/function/instance";

    protected ConceptRelationshipNode (TaxonomyXBRL taxonomy, ConceptRelationshipNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
        : base (taxonomy, dn, tableEnclosingLink, parent, order)
    {
        // Without a formula axis item the node behaves as descendant-or-self.
        var axis = dn.FormulaAxisItem is ConceptRelationshipFormulaAxisType a ? a : ConceptRelationshipFormulaAxisType.descendantorself;
        // The axes combine three flags; for example siblingordescendant sets sibling and deep but
        // not withSelf, so the source is dropped while its siblings and their descendants are
        // added.
        var withSelf = axis is ConceptRelationshipFormulaAxisType.descendantorself or ConceptRelationshipFormulaAxisType.childorself
            or ConceptRelationshipFormulaAxisType.siblingorself or ConceptRelationshipFormulaAxisType.siblingordescendantorself;
        var sibling = axis is ConceptRelationshipFormulaAxisType.sibling or ConceptRelationshipFormulaAxisType.siblingorself
            or ConceptRelationshipFormulaAxisType.siblingordescendant or ConceptRelationshipFormulaAxisType.siblingordescendantorself;
        var deep = axis is ConceptRelationshipFormulaAxisType.descendant or ConceptRelationshipFormulaAxisType.descendantorself
            or ConceptRelationshipFormulaAxisType.siblingordescendant or ConceptRelationshipFormulaAxisType.siblingordescendantorself;
        // Generations 0 (or absent) means no depth limit.
        int generations = dn.GenerationsItemElementName == GenerationsItemChoiceType.generations
            && int.TryParse (dn.GenerationsItem, out var g) ? g : 0;
        // A missing linkrole or arcrole is passed as null, which the Network treats as any link
        // role or any arcrole.
        var network = new Network (taxonomy,
            dn.LinkroleItemElementName == LinkroleItemChoiceType.linkrole ? dn.LinkroleItem : null,
            dn.ArcroleItemElementName == ArcroleItemChoiceType.arcrole ? dn.ArcroleItem : null);

        // Only QName sources are used; xfi:root expands to every concept that starts an arc but is
        // never an arc target.
        var sources = (dn.RelationshipSourceItems ?? []).OfType<XmlQualifiedName> ()
            .SelectMany (q => q.Namespace == XfiNamespace && q.Name == "root"
                ? network.Roots ()
                : [taxonomy.GetConceptByQname (q)])
            .ToList ();

        // The counter is shared by all sources, so top-level concept nodes get orders 1, 2, 3
        // across sources in order.
        decimal pos = 0;
        foreach (var source in sources)
        {
            // For sibling axes the siblings of the source (its parents' children) are the starting
            // concepts; the source itself is kept for the "-or-self" variants.
            var start = sibling
                ? network.Parents (source).SelectMany (network.Children).Where (c => withSelf || c != source).Distinct ().ToList ()
                : [source];
            foreach (var concept in start)
            {
                // Self and sibling axes give each starting concept its own node, and any
                // descendants hang under that node from depth 1.
                if (withSelf || sibling)
                {
                    var node = new ConceptNode (taxonomy, concept, this, ++pos);
                    if (deep)
                        Expand (taxonomy, network, node, concept, 1, generations, true);
                }
                else
                {
                    // The child and descendant axes leave the source out and put its children
                    // straight under this node.
                    Expand (taxonomy, network, this, concept, 1, generations, deep);
                }
            }
        }
    }

    private static void Expand (TaxonomyXBRL taxonomy, Network network, Node parent, IConcept concept,
        int depth, int generations, bool deep)
    {
        // Depth counts the source's children as 1; on a descendant axis with generations 2,
        // children and grandchildren are added and the call at depth 3 returns.
        if (generations > 0 && depth > generations)
            return;
        // Orders restart at 1 under each parent and follow the arc order that Network.Children
        // yields.
        decimal pos = 0;
        foreach (var child in network.Children (concept))
        {
            var node = new ConceptNode (taxonomy, child, parent, ++pos);
            if (deep)
                Expand (taxonomy, network, node, child, depth + 1, generations, deep);
        }
    }

    public static RelationshipNode CreateNode (TaxonomyXBRL taxonomy, ConceptRelationshipNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order)
    {
        return new ConceptRelationshipNode (taxonomy, dn, tableEnclosingLink, parent, order);
    }

    /// <summary>
    /// Структурный нод одного концепта сети связей
    /// </summary>
    private sealed class ConceptNode : ClosedNode
    {
        internal ConceptNode (TaxonomyXBRL taxonomy, IConcept concept, IParentChild parent, decimal order)
            : base (parent)
        {
            Order = order;
            IdNode = concept.Name;
            var set = new ConstraintSet (null);
            // One unnamed constraint set fixes the concept aspect to this concept's QName.
            set.Aspects.Add (Aspect.AspectConcept.Create (taxonomy, new aspectsAbstractaspectConcept { Item = concept.Qname }));
            ConstraintSets.Add (set);
            foreach (var label in taxonomy.GetConceptLabelByHref (concept.Href, "ru"))
                Labels.Add (new Label (label));
        }
    }

    /// <summary>
    /// Arcs of one arcrole in the links of one role, read concept to concept through locators
    /// (also the member networks of explicit dimension filters).
    /// </summary>
    internal sealed class Network (TaxonomyXBRL taxonomy, string linkrole, string arcrole)
    {
        private readonly List<Link> links = linkrole == null ? taxonomy.Links : taxonomy.GetTaxonomyLinkByRole (linkrole);

        private IEnumerable<(Link Link, Arc Arc)> Arcs () =>
            links.SelectMany (l => l.Children.OfType<Arc> ().Where (a => arcrole == null || a.Arcrole == arcrole).Select (a => (l, a)));

        private IEnumerable<IConcept> Resolve (Link link, string label) =>
            taxonomy.GetElementByLabel (link, label).OfType<IConcept> ();

        /// <summary>
        /// Children come from arcs that start at locators pointing to the concept's href, sorted by
        /// arc order within each link, then deduplicated across links.
        /// </summary>
        internal IEnumerable<IConcept> Children (IConcept concept) =>
            links.SelectMany (l => taxonomy.GetLocatorByHref (l, concept.Href)
                .SelectMany (loc => taxonomy.GetArcByStartLabel (l, loc.Label))
                .Where (a => arcrole == null || a.Arcrole == arcrole)
                .OrderBy (a => a.Order)
                .SelectMany (a => Resolve (l, a.To)))
            .Distinct ();

        /// <summary>
        /// Scans every matching arc for one whose target resolves to the concept and returns the
        /// resolved sources of those arcs.
        /// </summary>
        internal IEnumerable<IConcept> Parents (IConcept concept) =>
            Arcs ().Where (x => Resolve (x.Link, x.Arc.To).Contains (concept))
                .SelectMany (x => Resolve (x.Link, x.Arc.From)).Distinct ();

        internal IEnumerable<IConcept> Roots ()
        {
            var arcs = Arcs ().ToList ();
            // Roots are arc sources never seen as a target; with arcs A→B and B→C only A is a
            // root.
            var targets = arcs.SelectMany (x => Resolve (x.Link, x.Arc.To)).ToHashSet ();
            return arcs.SelectMany (x => Resolve (x.Link, x.Arc.From)).Where (c => !targets.Contains (c)).Distinct ();
        }
    }
}
