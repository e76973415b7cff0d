/*
 * Primary item node: a concept in a definition link together with the hypercubes attached to it
 * and its domain-member children. The constructor reads the children at once, getting each through
 * PICollection.GetPI so shared concepts are reused and cycles throw. AddChild records the parent
 * both in Parent and in the child's parentItems list, so a child reached from several parents
 * knows all of them. EffectiveHypercubes joins the item's own hypercubes with those of all its
 * parents, and CheckHC requires every one of them to accept the members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Эллемент - первичный 
    /// </summary>
    public class PrimaryItem : IParentChild
    {
        /// <summary>
        /// Cache for EffectiveHypercubes, null until the first read.
        /// </summary>
        private List<HypercubeBase> effectiveHypercubes;
        private readonly ITaxonomyXBRL taxonomy;
        /// <summary>
        /// All primary-item parents, whereas Parent keeps only the last one set.
        /// </summary>
        private readonly List<PrimaryItem> parentItems = new List<PrimaryItem>();

        public IParentChild Parent { get; set; }

        public void AddChild(IParentChild newChild)
        {
            Children.Add(newChild);
            newChild.Parent = this;
            if (newChild is PrimaryItem childItem && !childItem.parentItems.Contains(this))
            {
                childItem.parentItems.Add(this);
            }
        }

        public void RemoveChild(IParentChild newChild)
        {
            Children.Remove(newChild);
            newChild.Parent = null;
            if (newChild is PrimaryItem childItem)
            {
                childItem.parentItems.Remove(this);
            }
        }

        public List<HypercubeBase> EffectiveHypercubes
        {
            get
            {
                // On first read, unions the item's own hypercubes with the effective hypercubes of
                // Parent and of every entry in parentItems, recursing upward; Union drops repeats
                // of the same cube object. Example: own {H1} and a parent with {H1, H2} give {H1,
                // H2}. Later reads return the cached list.
                if (effectiveHypercubes == null)
                {
                    effectiveHypercubes = Hypercubes;
                    if (this.Parent is PrimaryItem pitem)
                    {
                        effectiveHypercubes = effectiveHypercubes.Union(pitem.EffectiveHypercubes).ToList();
                    }
                    foreach (PrimaryItem parentItem in parentItems)
                    {
                        effectiveHypercubes = effectiveHypercubes.Union(parentItem.EffectiveHypercubes).ToList();
                    }
                }

                return effectiveHypercubes;
            }
        }

        public List<IParentChild> Children { get; } = new List<IParentChild>();
        public List<HypercubeBase> Hypercubes { get; } = new List<HypercubeBase>();

        internal PrimaryItem(ITaxonomyXBRL taxonomy, PICollection piCollection, Link link, IConcept concept)
        {
            Concept = concept;
            this.taxonomy = taxonomy;
            ReadChildren(piCollection, link, concept);
        }

        /// <summary>
        /// Концепт
        /// </summary>
        public IConcept Concept { get; set; }

        private void ReadChildren(PICollection piCollection, Link link, IConcept concept)
        {
            foreach (Locator locator in taxonomy.GetLocatorByHref(link, concept.Href))
            {
                // Only domain-member definition arcs leaving each locator of the concept are
                // followed.
                foreach (DefinitionArc arc in taxonomy.GetArcByStartLabel(link, locator.Label)
                    .Where(p => p.Arcrole == "http://xbrl.org/int/dim/arcrole/domain-member" && p is DefinitionArc))
                {
                    // With a targetRole, the child concept is looked up by the arc's To label in
                    // definition links of that role and built in that link; if no concept is
                    // found, construction throws.
                    if (!string.IsNullOrEmpty(arc.TargetRole))
                    {
                        PrimaryItem piItem = null;
                        foreach (Link theLink2 in taxonomy
                            .GetTaxonomyLinkByRole(arc.TargetRole)
                            .Where(
                                p => p.ExtendedLink
                                is definitionLink))
                        {
                            foreach (IElement element in taxonomy.GetElementByLabel(theLink2, arc.To))
                            {
                                if (element is Concept concept2)
                                {
                                    piItem = piCollection.GetPI(taxonomy, theLink2, concept2);
                                    break;
                                }
                            }
                        }

                        if (piItem == null)
                        {
                            throw new Exception("Не найден элемент с меткой " + arc.To + " для targetRole = " + arc.TargetRole);
                        }
                        AddChild(piItem);
                    }
                    else
                    {
                        // Without a targetRole, every concept element carrying the To label in the
                        // same link becomes a child.
                        foreach (IElement element in taxonomy.GetElementByLabel(link, arc.To))
                        {
                            if (element is Concept concept2)
                            {
                                AddChild(piCollection.GetPI(taxonomy, link, concept2));
                            }
                        }
                    }
                }
            }
        }

        public void AddHC(HypercubeBase hc)
        {
            // The same hypercube object is attached at most once.
            if (!this.Hypercubes.Contains(hc))
            {
                Hypercubes.Add(hc);
            }
        }

        /// <summary>
        /// Проверка валидности параметров концепции относительно гиперкубов
        /// </summary>
        /// <returns></returns>
        public bool CheckHC(IEnumerable<DimensionMember> members)
        {
            // True when no effective hypercube rejects the members; an item without hypercubes
            // accepts any set.
            return !EffectiveHypercubes
                .Any(x => !x.CheckHC(members));
        }
    }
}
