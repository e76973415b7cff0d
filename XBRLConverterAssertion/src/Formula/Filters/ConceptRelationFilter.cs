/*
 * Keeps facts whose concept stands in a chosen relation, along one arc network of the DTS, to a
 * source concept. The constructor reads the source, link role, arc role, arc name, axis and
 * generations from the resource, evaluating the expression forms once at that time. EvaluateFilter
 * picks the network with GetNetworkRelationship and turns the source into concept names with
 * EvaluateSourceElement. For every source name and every arc, ApplyAxis fills a map of related
 * concepts, and GetMatchItems copies the facts whose concept is in that map. The navigation
 * helpers walk the locators' InArcs and OutArcs.
 */
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters;

public class ConceptRelationFilter : ConceptCoverFilter
{
    public string Test { get; set; }
    public string Source { get; set; }
    public string SourceElement { get; set; }
    public string Linkrole { get; set; }
    public string Arcrole { get; set; }
    public string Linkname { get; set; }
    public string Arcname { get; set; }
    public string Axis { get; set; }
    public int Generations { get; set; }
    /// <summary>
    /// Holds the arcs of the network picked at the start of each EvaluateFilter call, and is null
    /// when no network matched. GetRootConceptsName and GetRootConcepts read it, so they depend on
    /// that assignment having run first.
    /// </summary>
    private HashSet<Arc> networkRelationship;
    // https://xbrl.org/Specification/xbrl-formulas/REC-2009-06-22/xbrl-formulas.html#sec-concept-relation-filter
    public ConceptRelationFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        string test = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
        // The test is trimmed and its whitespace runs are collapsed. An empty test is skipped when
        // filtering, so every arc then passes.
        Test = Regex.Replace(test.Trim(), @"\s+", " ");

        // Filling the following properties in parameter resource
        XElement? varConceptRelationFunc = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("variable")).FirstOrDefault();
        if (varConceptRelationFunc != null)
        {
            Source = varConceptRelationFunc.Value;
            SourceElement = "variable";
        }

        XElement? qNameConceptRelationFunc = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("qname")).FirstOrDefault();
        if (qNameConceptRelationFunc != null)
        {
            Source = qNameConceptRelationFunc.Value;
            SourceElement = "qname";
        }

        XElement? qNameExprConceptRelationFunc = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
        if (qNameExprConceptRelationFunc != null)
        {
            // Evaluated once here with no variable set or context, so the expression cannot draw
            // on the variables of a set.
            Source = EvaluateExpression<string>(qNameExprConceptRelationFunc.Value, null, null, null);
            SourceElement = "qnameExpression";
        }

        XElement? linkrole = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("linkrole")).FirstOrDefault();
        if (linkrole != null)
        {
            Linkrole = linkrole.Value;
        }

        // Each expression form, when present, overrides the literal value read just before it; the
        // same holds for arcrole, arcname and linkname below.
        XElement? linkroleExpression = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("linkroleExpression")).FirstOrDefault();
        if (linkroleExpression != null)
            Linkrole = EvaluateExpression<string>(linkroleExpression.Value, null, null, null);


        XElement? arcroleConceptRelationFunc = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("arcrole")).FirstOrDefault();
        if (arcroleConceptRelationFunc != null)
        {
            Arcrole = arcroleConceptRelationFunc.Value;
        }

        XElement? arcroleExpression = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("arcroleExpression")).FirstOrDefault();
        if (arcroleExpression != null)
            Arcrole = EvaluateExpression<string>(arcroleExpression.Value, null, null, null);


        XElement? arcname = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("arcname")).FirstOrDefault();
        if (arcname != null)
        {
            Arcname = arcname.Value;
        }


        XElement? arcnameExpression = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("arcnameExpression")).FirstOrDefault();
        if (arcnameExpression != null)
            Arcname = EvaluateExpression<string>(arcnameExpression.Value, null, null, null);


        XElement? linkname = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("linkname")).FirstOrDefault();
        if (linkname != null)
        {
            Linkname = linkname.Value;
        }


        XElement? linknameExpression = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("linknameExpression")).FirstOrDefault();
        if (linknameExpression != null)
            Linkname = EvaluateExpression<string>(linknameExpression.Value, null, null, null);

        XElement? axis = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("axis")).FirstOrDefault();
        if (axis != null)
        {
            Axis = axis.Value;
        }


        XElement? generations = resource.ResourceXElement.Elements().Where(d => d.Name.LocalName.Equals("generations")).FirstOrDefault();
        if (generations != null)
        {
            // int.Parse throws FormatException on a non-integer value. When the element is absent,
            // Generations stays 0, which ApplyAxis treats as no depth limit.
            Generations = int.Parse(generations.Value);
        }

    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        Dts = dts;
        // Stays "true" for every arc when no test is given. Otherwise it is replaced by the test's
        // value for each arc, and only the exact string "true" lets an arc's matches through.
        string testResult = "true";
        List<FactItem> itemListTemp = new();
        List<string> concepts = new();
        // Picked from the DTS of this call. When it is null, no arc is visited, so the result is
        // empty, or with Complement every input fact.
        networkRelationship = GetNetworkRelationship(dts);

        EvaluateSourceElement(variableSet, dts, concepts);
        foreach (var concept in concepts)
        {
            List<FactItem> temp = new();
            // Both the map and temp are cleared for each arc, so they hold only what that single
            // arc relates to the current source name.
            Dictionary<XmlQualifiedName, Concept> conceptsRelationship = new Dictionary<XmlQualifiedName, Concept>();
            if (networkRelationship is not null)
                foreach (var arc in networkRelationship)
                {
                    conceptsRelationship.Clear();
                    temp.Clear();
                    var from = arc.FromLocator;
                    Taxonomy.Concept conceptFrom = dts.GetConceptByID(from.HrefResourceId);
                    var to = arc.ToLocator;
                    Taxonomy.Concept conceptTo = dts.GetConceptByID(to.HrefResourceId);

                    if (!string.IsNullOrEmpty(Test))
                    {
                        // The test is evaluated with the arc element as its context, once per arc
                        // and source name.
                        testResult = EvaluateExpression<string>(Test, null, arc.ArcElement, null);
                    }

                    if (ApplyAxis(concept, conceptsRelationship, from, conceptFrom, conceptTo))
                    {
                        // Matches are appended per arc; repeats are dropped when the result is
                        // returned.
                        GetMatchItems(itemsToFilter, ref itemListTemp, testResult, ref temp, conceptsRelationship);
                    }
                }
        }
        // List.Contains checks each input fact against every collected match, so the complement is
        // every input fact that no arc matched, in input order.
        if (Complement)
            return itemsToFilter.Where(fact => !itemListTemp.Contains(fact)).ToList();
        return itemListTemp.Distinct().ToList();
    }



    /// <summary>
    /// Fills concepts with source concept names. For a variable source, the named fact variable's
    /// filters run over all instance facts, and the concept name of each surviving fact is added,
    /// repeats included. The name xfi:root stands for every root of the network. Any other source
    /// is a QName, whose prefix is resolved first in the document holding the variable set and then
    /// in the DTS.
    /// </summary>
    private void EvaluateSourceElement(VariableSet variableSet, DTS dts, List<string> concepts)
    {
        if (SourceElement.Equals("variable"))
        {
            FactVariable? fr = variableSet.GetFactVariable(Source, variableSet);
            List<FactItem> itemsToFilter = GetItems(InstanceDocument.Instance.Facts);
            var rezult = variableSet.FilteringFacts(variableSet, fr, itemsToFilter);
            foreach (var fact in rezult)
            {
                concepts.Add(fact.Concept.Name);
            }
        }
        else if (Source == "xfi:root")
        {
            concepts.AddRange(GetRootConceptsName());
        }
        else
        {
            string prefix = Source.GetPrefix();

            string ns = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(prefix);
            if (string.IsNullOrEmpty(ns))
            {
                ns = dts.NamsepaceManager.LookupNamespace(prefix);

            }
            // Only the concept's Name is kept, and ApplyAxis compares that name with the ends of
            // each arc.
            concepts.Add(dts.GetConceptByName(ns, Source.GetLocalName()).Name);
        }
    }

    /// <summary>
    /// Collects the names of concepts that are the source of some arc and have no incoming arc,
    /// each name once.
    /// </summary>
    private List<string> GetRootConceptsName()
    {
        List<string> names = new();
        if(networkRelationship is not null)
            foreach (var arc in networkRelationship)
            {
                var fromRoot = arc.FromLocator;
                Taxonomy.Concept conceptFrom = Dts.GetConceptByID(fromRoot.HrefResourceId);

                if (fromRoot.InArcs.Count == 0 && !names.Contains(conceptFrom.Name))
                {
                    names.Add(conceptFrom.Name);
                }
            }

        return names;
    }

    /// <summary>
    /// Returns the arcs of the first network key whose Item2 equals Linkrole, whose Item3 equals
    /// the local part of Arcname (any value when Arcname is null) and whose Item4 equals Arcrole.
    /// Returns null when no key matches.
    /// </summary>
    public HashSet<Arc> GetNetworkRelationship(DTS dts)
    {
        string? arcName = Arcname?.GetLocalName();
        foreach (var item in dts.NetworkRelationships.Keys)
        {
            if (item.Item2.Equals(Linkrole))
            {
                if (Arcname is null || item.Item3.Equals(arcName))
                {
                    if (item.Item4.Equals(Arcrole))
                    {
                        return dts.NetworkRelationships[item];
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Fills the relation map for one arc when its source end (or, for some axes, its target end) is
    /// the source concept, and returns whether it did.
    /// </summary>
    internal bool ApplyAxis(string sourceConcept, Dictionary<XmlQualifiedName, Concept> conceptsRelationship, Locator from, Concept conceptFrom, Concept conceptTo)
    {
        // An axis value not listed below returns false, so the arc contributes no facts.
        switch (Axis)
        {
            // Example for an arc A to B with source A: child-or-self maps A and B, while child
            // maps only B.
            case "child-or-self":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    conceptsRelationship.Add(conceptFrom.Qname, conceptFrom);
                    conceptsRelationship.Add(conceptTo.Qname, conceptTo);
                    return true;
                }
                break;
            case "child":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    conceptsRelationship.Add(conceptTo.Qname, conceptTo);
                    return true;
                }
                break;
            case "descendant-or-self":
                // Case descendant-or-self with all levels (infinity generations)
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    // A Generations value above 0 limits the depth: 1 gives the targets of the
                    // source's outgoing arcs, and 2 adds their children. A value of 0 walks every
                    // level. Each arc leaving the source triggers this walk again, and the repeats
                    // are dropped when EvaluateFilter returns.
                    if (Generations > 0)
                    {
                        var levels = GetDescendants(from, Generations);
                        foreach (var concept in levels)
                        {
                            conceptsRelationship[concept.Qname] = concept;
                        }
                    }
                    else
                    {
                        var descendants = GetDescendants(from);
                        foreach (var descendant in descendants)
                        {
                            conceptsRelationship[descendant.Qname] = descendant;
                        }
                    }
                    // The source concept itself is added after its descendants.
                    conceptsRelationship.Add(conceptFrom.Qname, conceptFrom);
                    return true;
                }
                break;
            case "descendant":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    if (Generations > 0)
                    {
                        var levels = GetDescendants(from, Generations);
                        foreach (var concept in levels)
                        {
                            conceptsRelationship[concept.Qname] = concept;
                        }
                    }
                    else
                    {
                        var descendants = GetDescendants(from);
                        foreach (var descendant in descendants)
                        {
                            conceptsRelationship[descendant.Qname] = descendant;
                        }
                    }
                    return true;
                }
                break;
            case "parent-or-self":
                // The parents are computed for every arc before the name test. With source A they
                // are the far ends of A's incoming arcs, plus A itself. With source B, the arc's
                // own ends A and B are mapped.
                var parents = GetParents(from);
                parents.Add(conceptFrom);
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    foreach (var parent in parents)
                    {
                        conceptsRelationship.Add(parent.Qname, parent);
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    conceptsRelationship[conceptFrom.Qname] = conceptFrom;
                    conceptsRelationship[conceptTo.Qname] = conceptTo;
                    return true;
                }
                break;
            case "parent":
                // With source A on arc A to B, the map gets A's parents. With source B, it gets A,
                // which is B's parent through this arc.
                var prnts = GetParents(from);
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    foreach (var parent in prnts)
                    {
                        conceptsRelationship.Add(parent.Qname, parent);
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    conceptsRelationship[conceptFrom.Qname] = conceptFrom;
                    return true;
                }
                break;
            case "ancestor-or-self":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    // Maps all ancestors of the source, or only those within Generations levels,
                    // and then adds the source itself.
                    var ancestors = Generations > 0 ? GetAncestors(from, Generations) : GetAncestors(from);
                    ancestors.Add(conceptFrom);
                    foreach (var ancestor in ancestors)
                    {
                        conceptsRelationship[ancestor.Qname] = ancestor;
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    // The source is the target end, so conceptFrom is already one generation up
                    // and the remaining depth is Generations - 1. Example: Generations 2 on arc A
                    // to B with source B maps A and A's parents, plus B itself.
                    var ancestors = Generations > 0 ? GetAncestors(from, Generations - 1) : GetAncestors(from);
                    ancestors.Add(conceptFrom);
                    ancestors.Add(conceptTo);
                    foreach (var ancestor in ancestors)
                    {
                        conceptsRelationship[ancestor.Qname] = ancestor;
                    }
                    return true;
                }
                break;
            case "ancestor":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    var ancestors = Generations > 0 ? GetAncestors(from, Generations) : GetAncestors(from);
                    foreach (var ancestor in ancestors)
                    {
                        conceptsRelationship[ancestor.Qname] = ancestor;
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    // Uses the same depth rule as ancestor-or-self, but the source B is not added.
                    var ancestors = Generations > 0 ? GetAncestors(from, Generations - 1) : GetAncestors(from);
                    ancestors.Add(conceptFrom);
                    foreach (var ancestor in ancestors)
                    {
                        conceptsRelationship[ancestor.Qname] = ancestor;
                    }
                    return true;
                }
                break;
            case "sibling":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    // Maps the other children of the source's parents, or the other roots when the
                    // source has no incoming arc.
                    var siblings = GetSiblings(from, conceptFrom);
                    foreach (var sibling in siblings)
                    {
                        conceptsRelationship.Add(sibling.Qname, sibling);
                    }
                    return true;

                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    // From the target end, the siblings are the other direct children of the arc's
                    // source concept.
                    foreach (var siblingConcept in GetDescendants(from, 1))
                    {
                        if (!siblingConcept.Equals(conceptTo))
                        {
                            conceptsRelationship[siblingConcept.Qname] = siblingConcept;
                        }
                    }
                    return true;
                }
                break;
            case "sibling-or-self":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    var siblings = GetSiblings(from, conceptFrom);
                    siblings.Add(conceptFrom);
                    foreach (var sibling in siblings)
                    {
                        conceptsRelationship.Add(sibling.Qname, sibling);
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    foreach (var siblingConcept in GetDescendants(from, 1))
                    {
                        // Here conceptTo is not excluded, which gives the self part of the axis.
                        conceptsRelationship[siblingConcept.Qname] = siblingConcept;
                    }
                    return true;
                }
                break;
            case "sibling-or-descendant":
                if (sourceConcept.Equals(conceptFrom.Name))
                {
                    // Maps the siblings of the source, followed by all its descendants at any
                    // depth.
                    var sibplings_descendants = GetSiblings(from, conceptFrom);
                    sibplings_descendants.AddRange(GetDescendants(from));
                    foreach (var sibling_descendant in sibplings_descendants)
                    {
                        conceptsRelationship[sibling_descendant.Qname] = sibling_descendant;
                    }
                    return true;
                }
                else if (sourceConcept.Equals(conceptTo.Name))
                {
                    foreach (var siblingConcept in GetDescendants(from, 1))
                    {
                        if (!siblingConcept.Equals(conceptTo))
                        {
                            conceptsRelationship[siblingConcept.Qname] = siblingConcept;
                        }
                    }
                    return true;
                }
                break;
            default:
                break;
        }
        return false;
    }
    /// <param name="itemsToFilter">исходный список (фактов)</param>
    /// <param name="itemListTemp">фильтрованный список</param>
    /// <param name="result">результат</param>
    /// <param name="temp">вспомогательный список</param>
    /// <param name="conceptsRelationship">список концептов участвующих в отношении</param>
    private void GetMatchItems(List<FactItem> itemsToFilter, ref List<FactItem> itemListTemp, string result, ref List<FactItem> temp, Dictionary<XmlQualifiedName, Concept> conceptsRelationship)
    {
        // Only this arc's map is consulted. A fact is copied into temp when the test result is
        // "true" and the QName of the fact's concept is a key of the map.
        foreach (var fact in itemsToFilter)
        {
            if (Complement)
            {
                // With Complement the matches are gathered the same way, and EvaluateFilter returns
                // the facts outside all of them.
                if (result.Equals("true") && conceptsRelationship.TryGetValue(fact.Concept.Qname, out _))
                {
                    temp.Add(fact);
                }

            }
            else
            {
                if (result.Equals("true") && conceptsRelationship.TryGetValue(fact.Concept.Qname, out _))
                {
                    temp.Add(fact);
                }
            }

        }
        // The caller cleared temp before this arc, so only this arc's matches are appended to the
        // running result.
        itemListTemp.AddRange(temp);
    }

    /// <summary>
    /// For a root locator, returns the other roots, or an empty list if the concept is not among
    /// them. Otherwise it collects every target of each parent's outgoing arcs except the concept
    /// itself, so a concept with two parents can list a sibling twice.
    /// </summary>
    private List<Concept> GetSiblings(Locator fromRoot, Concept fromConcept)
    {
        List<Concept> siblings = new List<Concept>();
        // Корень, у которого не задан посоледователь
        if (fromRoot.InArcs.Count == 0)
        {
            List<Concept> roots = GetRootConcepts();
            if (roots.Contains(fromConcept))
            {
                // Removing the concept is harmless because roots is a fresh list built by
                // GetRootConcepts.
                roots.Remove(fromConcept);
                return roots;
            }
        }
        else
        {
            foreach (var intoArc in fromRoot.InArcs)
            {
                foreach (var locItem in intoArc.FromLocator.OutArcs)
                {
                    var to = locItem.ToLocator;
                    Concept toConcept = Dts.GetConceptByID(to.HrefResourceId);
                    if (!toConcept.Equals(fromConcept))
                    {
                        siblings.Add(toConcept);
                    }
                }
            }
        }
        return siblings;
    }
    private List<Concept> GetRootConcepts()
    {
        // Makes the same selection as GetRootConceptsName, but returns concepts instead of names.
        List<Concept> roots = new List<Concept>();

        if (networkRelationship is not null)
            foreach (var item in networkRelationship)
            {
                var fromRoot = item.FromLocator;
                Concept conceptFrom = Dts.GetConceptByID(fromRoot.HrefResourceId);

                if (fromRoot.InArcs.Count == 0 && !roots.Contains(conceptFrom))
                {
                    roots.Add(conceptFrom);
                }
            }

        return roots;
    }

    private List<Concept> GetAncestors(Locator fromRoot)
    {
        // Follows incoming arcs upward with no depth limit, listing each parent before its own
        // ancestors. A concept reached by two paths is listed twice.
        List<Concept> ancestors = new List<Concept>();

        foreach (var arch in fromRoot.InArcs)
        {
            var from = arch.FromLocator;
            Concept conceptFrom = Dts.GetConceptByID(from.HrefResourceId);

            ancestors.Add(conceptFrom);
            ancestors.AddRange(GetAncestors(arch.FromLocator));
        }
        return ancestors;
    }
    private List<Concept> GetAncestors(Locator fromRoot, int level)
    {
        List<Concept> ancestors = new List<Concept>();
        // Level 1 returns the parents only, and level 2 adds the grandparents. Level 0 ends the
        // recursion.
        if (level == 0)
        {
            return ancestors;
        }
        foreach (var arch in fromRoot.InArcs)
        {
            Concept conceptFrom = Dts.GetConceptByID(arch.FromLocator.HrefResourceId);
            ancestors.Add(conceptFrom);
            ancestors.AddRange(GetAncestors(arch.FromLocator, level - 1));
        }
        return ancestors;
    }
    private List<Concept> GetParents(Locator fromRoot)
    {
        List<Concept> parents = new List<Concept>();
        foreach (var arch in fromRoot.InArcs)
        {
            var from = arch.FromLocator;
            Concept conceptFrom = Dts.GetConceptByID(from.HrefResourceId);
            parents.Add(conceptFrom);
        }
        return parents;
    }
    private List<Concept> GetDescendants(Locator fromRoot, int level)
    {
        // Mirrors the bounded GetAncestors over outgoing arcs: level 1 gives the direct children,
        // in depth-first order.
        List<Concept> descendants = new List<Concept>();

        if (level == 0)
        {
            return descendants;
        }
        foreach (var arc in fromRoot.OutArcs)
        {
            var to = arc.ToLocator;
            Concept conceptTo = Dts.GetConceptByID(to.HrefResourceId);

            descendants.Add(conceptTo);
            descendants.AddRange(GetDescendants(arc.ToLocator, level - 1));
        }
        return descendants;
    }
    private List<Concept> GetDescendants(Locator fromRoot)
    {
        // Returns every concept reachable over outgoing arcs, in depth-first order, with repeats
        // kept.
        List<Concept> descendants = new List<Concept>();

        foreach (var arc in fromRoot.OutArcs)
        {
            var to = arc.ToLocator;
            Concept conceptTo = Dts.GetConceptByID(to.HrefResourceId);

            descendants.Add(conceptTo);
            descendants.AddRange(GetDescendants(arc.ToLocator));
        }
        return descendants;
    }
}
