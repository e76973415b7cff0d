/*
 * Turns formula filter resources from a linkbase into filter objects and gives concrete filters
 * the shared helpers they use to narrow fact item lists. CreateFilter picks a subclass from the
 * resource's element local name, then copies the complement and cover flags from the arc that
 * attached the filter. And and or filters get their sub-filters through boolean-filter arcs, which
 * may point at resources in the same extended link or, through a locator, at resources in sibling
 * extended links of the same linkbase document. The helpers evaluate XPath expressions against the
 * instance document, flatten tuples, find the fact variable that owns a filter, walk member
 * hierarchies by axis and check for dependence on fact variables.
 */
namespace XBRLConverter.Assertion.Formula
{
    using Filters;
    using Linkbase;
    using Taxonomy;
    using Instance;
    using Expression;
    using System.Linq;
    using System.Xml.Linq;
    using Utilities;
    using System;

    public abstract class Filter : FormulaResource
    {

        protected System.Collections.Generic.Dictionary<string, string> namespaces = new System.Collections.Generic.Dictionary<string, string>();

        public Filter(Resource resource, DTS dTS) : base(resource)
        {
            Dts = dTS;
        }

        /// <summary>
        /// Returns the items from itemList that pass this filter. The base class only stores
        /// Complement and Cover and never applies them itself.
        /// </summary>
        public abstract System.Collections.Generic.List<FactItem> EvaluateFilter(VariableSet variableSet, System.Collections.Generic.List<FactItem> itemList, DTS dts);

        /// <summary>
        /// Returns null, without reading any arc attribute, when the local name matches no case.
        /// The filter's complement and cover come from the arc that attached it, so the same
        /// resource built from two different arcs can get different flags.
        /// </summary>
        internal static Filter CreateFilter(Arc variableFilterArc, Resource filterResource, VariableSet variableSet, DTS dts, FactVariable factVariable)
        {
            XBRLConverter.Assertion.Formula.Filter filter = null;
            try
            {
                // The match uses the element's local name only, so the namespace is ignored. Only
                // the typedDimension, periodStart, periodEnd, periodInstant, general and
                // matchDimension constructors receive the variable set, and only aspectCover
                // receives the fact variable.
                switch (filterResource.LocalName)
                {
                    case "parentFilter":
                        filter = new Filters.ParentFilter(filterResource, dts);
                        break;

                    case "ancestorFilter":
                        filter = new Filters.AncestorFilter(filterResource, dts);
                        break;

                    case "siblingFilter":
                        filter = new Filters.SiblingFilter(filterResource, dts);
                        break;

                    case "locationFilter":
                        filter = new Filters.LocationFilter(filterResource, dts);
                        break;

                    case "conceptName":
                        filter = new Filters.ConceptNameFilter(filterResource, dts);
                        break;

                    case "conceptBalance":
                        filter = new Filters.ConceptBalanceFilter(filterResource, dts);
                        break;

                    case "conceptPeriodType":
                        filter = new Filters.ConceptPeriodTypeFilter(filterResource, dts);
                        break;

                    case "conceptCustomAttribute":
                        filter = new Filters.ConceptCustomAttributeFilter(filterResource, dts);
                        break;

                    case "conceptDataType":
                        filter = new Filters.ConceptDataTypeFilter(filterResource, dts);
                        break;

                    case "conceptSubstitutionGroup":
                        filter = new Filters.ConceptSubstitutionGroupFilter(filterResource, dts);
                        break;

                    case "explicitDimension":
                        filter = new Filters.ExplicitDimensionFilter(filterResource, dts);
                        break;

                    case "typedDimension":
                        filter = new Filters.TypedDimensionFilter(filterResource, dts, variableSet);
                        break;

                    case "period":
                        filter = new Filters.Period(filterResource, dts);
                        break;

                    case "periodStart":
                        filter = new Filters.PeriodStartFilter(filterResource, dts, variableSet);
                        break;

                    case "periodEnd":
                        filter = new Filters.PeriodEndFilter(filterResource, dts, variableSet);
                        break;

                    case "periodInstant":
                        filter = new Filters.PeriodInstantFilter(filterResource, dts, variableSet);
                        break;

                    case "forever":
                        filter = new Filters.ForeverFilter(filterResource, dts);
                        break;

                    case "instantDuration":
                        filter = new Filters.InstantDurationFilter(filterResource, dts);
                        break;

                    case "generalMeasures":
                        filter = new Filters.GeneralMeasuresFilter(filterResource, dts);
                        break;

                    case "singleMeasure":
                        filter = new Filters.SingleMeasureFilter(filterResource, dts);
                        break;

                    case "identifier":
                        filter = new Filters.IdentifierFilter(filterResource, dts);
                        break;

                    case "specificScheme":
                        filter = new Filters.SpecificSchemeFilter(filterResource, dts);
                        break;

                    case "regexpScheme":
                        filter = new Filters.RegExpSchemeFilter(filterResource, dts);
                        break;

                    case "specificIdentifier":
                        filter = new Filters.SpecificIdentifierFilter(filterResource, dts);
                        break;

                    case "regexpIdentifier":
                        filter = new Filters.RegExpIdentifierFilter(filterResource, dts);
                        break;

                    case "general":
                        filter = new Filters.GeneralFilter(filterResource, dts, variableSet);
                        break;

                    case "scenario":
                        filter = new Filters.ScenarioFilter(filterResource, dts);
                        break;

                    case "nil":
                        filter = new Filters.NilFilter(filterResource, dts);
                        break;

                    case "precision":
                        filter = new Filters.PrecisionFilter(filterResource, dts);
                        break;

                    case "andFilter":
                        // Sub-filters are built right away and recursively, so a nested andFilter
                        // or orFilter inside this one is expanded before this case returns.
                        filter = new Filters.AndFilter(filterResource, dts);
                        (filter as Filters.AndFilter).SubFilters.AddRange(GetSubFilters(filterResource.Label, filterResource.ExtendedLinkParent, variableSet, dts, factVariable));
                        break;

                    case "orFilter":
                        filter = new Filters.OrFilter(filterResource, dts);
                        (filter as Filters.OrFilter).SubFilters.AddRange(GetSubFilters(filterResource.Label, filterResource.ExtendedLinkParent, variableSet, dts, factVariable));
                        break;

                    case "conceptRelation":
                        filter = new Filters.ConceptRelationFilter(filterResource, dts);
                        break;

                    case "matchConcept":
                        filter = new Filters.MatchConceptFilter(filterResource, dts);
                        break;

                    case "matchLocation":
                        filter = new Filters.MatchLocationFilter(filterResource, dts);
                        break;

                    case "matchUnit":
                        filter = new Filters.MatchUnitFilter(filterResource, dts);
                        break;

                    case "matchEntityIdentifier":
                        filter = new Filters.MatchEntityIdentifierFilter(filterResource, dts);
                        break;

                    case "matchPeriod":
                        filter = new Filters.MatchPeriodFilter(filterResource, dts);
                        break;

                    case "matchScenario":
                        filter = new Filters.MatchScenarioFilter(filterResource, dts);
                        break;

                    case "matchNonXDTSegment":
                        filter = new Filters.MatchNonXDTSegmentFilter(filterResource, dts);
                        break;

                    case "matchNonXDTScenario":
                        filter = new Filters.MatchNonXDTScenarioFilter(filterResource, dts);
                        break;

                    case "matchDimension":
                        filter = new Filters.MatchDimensionFilter(filterResource, dts, variableSet);
                        break;

                    case "relativeFilter":
                        filter = new Filters.RelativeFilter(filterResource, dts);
                        break;

                    case "aspectCover":
                        filter = new Filters.AspectCoverFilter(filterResource, dts, factVariable);
                        break;
                }

                if(filter != null)
                {
                    // The complement attribute must be present. bool.Parse accepts only "true" or
                    // "false", in any case and with surrounding whitespace; "1" or "0" throws
                    // FormatException.
                    filter.Complement = bool.Parse(variableFilterArc.ArcElement.Attribute("complement").Value);
                    // Cover is optional and keeps its default of false when the arc has no cover
                    // attribute.
                    if(variableFilterArc.ArcElement.Attribute("cover") != null)
                        filter.Cover = bool.Parse(variableFilterArc.ArcElement.Attribute("cover").Value);
                }

                return filter;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Collects the direct sub-filters of one boolean filter. Each sub-filter is built by
        /// CreateFilter with the boolean-filter arc that reaches it, so its complement and cover
        /// come from that arc. Returns an empty list when the extended link has no arcs under the
        /// label.
        /// </summary>
        protected static System.Collections.Generic.List<Filter> GetSubFilters(string booleanFilterLabel, ExtendedLink extendedLink, VariableSet variableSet, DTS dts, FactVariable factVariable)
        {
            var subFilters = new System.Collections.Generic.List<Filter>();
            if(extendedLink.DictArcs.TryGetValue(booleanFilterLabel, out System.Collections.Generic.List<Arc> arcs))
            {
                foreach (var boolFilterArc in arcs)
                {
                    // Arcs listed under the label are used only when they are boolean-filter arcs
                    // that start at this filter. Any other listed arc is skipped.
                    if (boolFilterArc.RoleType == ArcRole.arcRoleBooleanFilter && boolFilterArc.FromId == booleanFilterLabel)
                    {
                        // A target may be a resource with the arc's to-label in the arc's own
                        // extended link, or a locator with that label that points at a resource by
                        // id. Both sources are combined.
                        var toResources = GetResources(boolFilterArc.ToId, boolFilterArc.ExtendedLinkParent);
                        toResources.AddRange(GetResources(GetLocator(boolFilterArc.ToId, boolFilterArc.ExtendedLinkParent), boolFilterArc.ExtendedLinkParent));
                        foreach (var toResource in toResources)
                        {
                            var filter = CreateFilter(boolFilterArc, toResource, variableSet, dts, factVariable);
                            subFilters.Add(filter);
                        }
                    }
                }
            }
            return subFilters;
        }

        /// <summary>
        /// Linear search over the extended link's locators, using ordinal case-sensitive Equals;
        /// the first match wins. Returns null for a null link, a blank label or no match.
        /// </summary>
        protected static Locator GetLocator(string locatorLabel, ExtendedLink extendedLinkParent)
        {
            if (extendedLinkParent != null && !string.IsNullOrWhiteSpace(locatorLabel))
            {
                foreach (var locator in extendedLinkParent.Locators)
                {
                    if (locator.Label.Equals(locatorLabel))
                    {
                        return locator;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// When the label is found, this returns the list held in the DictResource dictionary
        /// itself, not a copy. Otherwise it returns a new empty list.
        /// </summary>
        protected static System.Collections.Generic.List<Resource> GetResources(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            if (!extendedLinkParent.DictResource.TryGetValue(resourceLabel, out System.Collections.Generic.List<Resource> res))
                res = new System.Collections.Generic.List<Resource>();
            return res;
        }

        /// <summary>
        /// Resolves a locator across every extended link of the linkbase document that owns
        /// extendedLinkParent, collecting resources whose id equals the locator's HrefResourceId. A
        /// locator can therefore reach a resource in a different extended link of the same
        /// document. Returns an empty list when the locator or the link is null.
        /// </summary>
        protected static System.Collections.Generic.List<Resource> GetResources(Locator locator, ExtendedLink extendedLinkParent)
        {
            System.Collections.Generic.List<Resource> resources = new System.Collections.Generic.List<Resource>();
            if (locator != null && extendedLinkParent != null)
            {
                var siblingExtLinks = ((extendedLinkParent.ParentDocument) as LinkbaseDocument).ExtendedLinks;
                foreach (var ext in siblingExtLinks)
                {
                    if (ext.DictResourceId.TryGetValue(locator.HrefResourceId, out System.Collections.Generic.List<Resource> res))
                        resources.AddRange(res);
                }
            }
            return resources;
        }

        /// <summary>
        /// Evaluates an XPath expression and converts the result to T. Without a variable set, the
        /// expression gets no variable bindings at all.
        /// </summary>
        protected T EvaluateExpression<T>(string expression, VariableSet variableSet = null, XElement context = null, System.Collections.Generic.List<IExpressionVariable> dependentVariableValues = null)
        {
            // With no context given, the expression runs against the root element of the shared
            // instance document.
            var xDocument = context ?? InstanceDocument.Instance.ThisXDocument.Root;
            var expr = XPath2ExpressionFactory.Instance.GetExpression(expression);

            var expressionVariables = new System.Collections.Generic.List<IExpressionVariable>();
            if (variableSet != null)
            {
                // Values already supplied by the caller form the starting list, and
                // GetVariableVals4Expression then returns the full list for the variable names the
                // expression references. An empty or null list of supplied values starts it from a
                // new empty list.
                if (dependentVariableValues != null && dependentVariableValues.Any())
                {
                    expressionVariables = dependentVariableValues;
                }
                expressionVariables = variableSet.GetVariableVals4Expression(expr.GetExpressionVariableNames(), expressionVariables, false);
            }

            var expressionContext = XPath2ExpressionContextFactory.Instance.GetExpressionContext(xDocument);
            return expr.EvaluateExpression<T>(expressionContext, expressionVariables);
        }

        /// <summary>
        /// Flattens facts into items at any nesting depth, keeping their order. For [item A,
        /// tuple(item B, tuple(item C))] the result is [A, B, C]. A fact that is neither an item
        /// nor a tuple is dropped.
        /// </summary>
        protected System.Collections.Generic.List<FactItem> GetItems(System.Collections.Generic.List<Fact> facts)
        {
            var factItems = new System.Collections.Generic.List<FactItem>();
            foreach (var fact in facts)
            {
                if (fact is FactItem)
                {
                    factItems.Add(fact as FactItem);
                }
                if (fact is FactTuple)
                {
                    factItems.AddRange(GetItems((fact as FactTuple).Facts));
                }
            }
            return factItems;
        }

        /// <summary>
        /// Finds the fact variable that owns the filter. This is the first variable with a filter
        /// arc to filterLabel whose from-label is also the target of one of the variable set's
        /// arcs, which means the variable is bound into this assertion or formula. Returns null if
        /// there is none.
        /// </summary>
        protected FactVariable GetFactVariableFromFilter(string filterLabel, VariableSet assertionOrFormula)
        {
            foreach (var factVariable in assertionOrFormula.FactVariables)
            {
                foreach (var filterArc in factVariable.VariableFilterArcs)
                {
                    if (filterArc.ToId.Equals(filterLabel))
                    {
                        foreach (var variableSetArc in assertionOrFormula.VariableSetArcs)
                        {
                            if (filterArc.FromId.Equals(variableSetArc.To))
                            {
                                return factVariable;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same search as GetFactVariableFromFilter but returns the name carried by the
        /// variable-set arc, because the variable's name lives on that arc. Example: filter "f1", a
        /// filter arc from "v1" to "f1", and a set arc to "v1" named "x" give "x".
        /// </summary>
        protected string GetVariableName(string filterLabel, VariableSet assertionOrFormula)
        {
            foreach (var factVariable in assertionOrFormula.FactVariables)
            {
                foreach (var filterArc in factVariable.VariableFilterArcs)
                {
                    if (filterArc.ToId.Equals(filterLabel))
                    {
                        foreach (var variableSetArc in assertionOrFormula.VariableSetArcs)
                        {
                            if (filterArc.FromId.Equals(variableSetArc.To))
                            {
                                return variableSetArc.Name;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tests whether explicitMemberValue lies on the given axis from locatorFrom. Concepts are
        /// compared by Name against the member's local name only, so its prefix is ignored. With
        /// arcs A→B→C from A: "p:B" satisfies child, and "p:C" satisfies only descendant and
        /// descendant-or-self. Any other axis value returns false.
        /// </summary>
        protected bool IsAxisSatisfied(MemberModel memberModel, Locator locatorFrom, Concept conceptFrom, FactItem itemToFilter, string explicitMemberValue)
        {
            switch (memberModel.Axis)
            {
                // For child-or-self, explicitMemberValue is compared with the parent and then
                // with each child.
                case "child-or-self":
                    // The self check compares against conceptFrom, which the caller supplies, not
                    // the concept behind locatorFrom.
                    if (conceptFrom.Name == explicitMemberValue.GetLocalName())
                    {
                        return true;
                    }
                    foreach (var arc in locatorFrom.OutArcs)
                    {
                        var c = Dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                        if (c.Name == explicitMemberValue.GetLocalName())
                        {
                            return true;
                        }
                    }
                    break;

                case "child":
                    foreach (var arc in locatorFrom.OutArcs)
                    {
                        var c = Dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                        if (c.Name == explicitMemberValue.GetLocalName())
                        {
                            return true;
                        }
                    }
                    break;

                case "descendant-or-self":
                    var descendants = GetDescendants(locatorFrom);
                    descendants.Add(conceptFrom.Name);
                    if (descendants.Contains(explicitMemberValue.GetLocalName()))
                    {
                        return true;
                    }
                    break;

                case "descendant":
                    var desc = GetDescendants(locatorFrom);
                    if (desc.Contains(explicitMemberValue.GetLocalName()))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Depth-first walk over OutArcs that adds each child's concept name before the names of
        /// its own descendants. A name reachable along two paths appears twice, which does not
        /// affect the Contains checks above.
        /// </summary>
        private System.Collections.Generic.List<string> GetDescendants(Locator fromLocator)
        {
            var descendandts = new System.Collections.Generic.List<string>();
            foreach (var arc in fromLocator.OutArcs)
            {
                var toLocator = arc.ToLocator;
                var concept = Dts.GetConceptByID(toLocator.HrefResourceId);
                descendandts.Add(concept.Name);
                descendandts.AddRange(GetDescendants(arc.ToLocator));
            }
            return descendandts;
        }

        /// <summary>
        /// Returns true as soon as any name resolves to a FactVariable, or to a GeneralVariable
        /// whose dependencies lead to one at any depth. Any other result from GetVariable,
        /// including null, is skipped.
        /// </summary>
        protected bool CheckIfExpressionDependsOnFactVariables(VariableSet variableSetType, System.Collections.Generic.List<string> exprVariables)
        {
            foreach (var variableName in exprVariables)
            {
                var variable = variableSetType.GetVariable(variableName, variableSetType);
                if (variable is FactVariable)
                {
                    return true;
                }
                if (variable is GeneralVariable)
                {
                    bool found = CheckIfGeneralVariableDependsOnfactVariable(variableSetType, variableName);
                    if (found)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as above, applied to the variables that one general variable depends on,
        /// recursing through further general variables.
        /// </summary>
        private bool CheckIfGeneralVariableDependsOnfactVariable(VariableSet variableSetType, string depVarName)
        {
            System.Collections.Generic.List<string> dependencyVariables = variableSetType.GetDependecyVariables(variableSetType, depVarName);
            foreach (var variableName in dependencyVariables)
            {
                var variable = variableSetType.GetVariable(variableName, variableSetType);
                if (variable is FactVariable)
                {
                    return true;
                }
                if (variable is GeneralVariable)
                {
                    bool found = CheckIfGeneralVariableDependsOnfactVariable(variableSetType, variableName);
                    if (found)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expands variable names with everything they depend on. For each name it adds that name's
        /// direct dependencies, then their expansion, and appends the input names last, so
        /// duplicates are possible. If a depends on b and b depends on c, [a] gives [b, c, c, b,
        /// a]; the Distinct at the call site reduces this to [b, c, a].
        /// </summary>
        protected System.Collections.Generic.List<string> GetAllVariablesWithDependantVariables(VariableSet variableSet, System.Collections.Generic.List<string> exprVariables)
        {
            var result = new System.Collections.Generic.List<string>();
            foreach (var exprVariable in exprVariables)
            {
                var variables = variableSet.GetDependecyVariables(variableSet, exprVariable);
                result.AddRange(variables);
                result.AddRange(GetAllVariablesWithDependantVariables(variableSet, variables));
            }
            result.AddRange(exprVariables);
            return result;
        }

        protected virtual bool CheckIfFilterVariableDependent(VariableSet variableSet, string expression)
        {
            // The names referenced in the expression are expanded through their dependencies and
            // de-duplicated before the fact-variable check.
            var exprVariables = expression.GetVaribles();
            exprVariables = GetAllVariablesWithDependantVariables(variableSet, exprVariables).Distinct().ToList();
            return CheckIfExpressionDependsOnFactVariables(variableSet, exprVariables);
        }

        /// <summary>
        /// Filters that do not override this accept every item.
        /// </summary>
        internal virtual bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            return true;
        }

        public DTS Dts { get; set; }
        public bool Complement { get; set; }
        public bool Cover { get; set; }
        /// <summary>
        /// The defaults mean no covered aspects and no dependence on fact variable values, unless a
        /// subclass overrides them.
        /// </summary>
        public virtual System.Collections.Generic.List<string> AspectCovered { get => null; }
        public virtual bool DependOnFactVariableValue { get => false; }
    }
}
