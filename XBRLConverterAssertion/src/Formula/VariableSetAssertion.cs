/*
 * Builds and runs XBRL variable-set assertions over the facts of an instance document. The
 * constructor reads the assertion element's attributes. It then follows arcs that start at the
 * assertion, both in its own extended link and through locators pointing at it from any extended
 * link of the same linkbase document, to collect severities, messages, variables, a precondition,
 * per-variable filters and group filters. EvaluateFactVariables narrows the instance facts, orders
 * the variables by dependency, filters the facts for each fact variable and records fallbacks and
 * evaluation order. HandleNewCombinationExpression evaluates the precondition and test for one
 * combination of facts and passes each outcome to BuildMessage4Expression, which reports it to the
 * FormulaProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using XBRLAssertion.EvaluationResults;
using XBRLAssertion.EvaluationResults.TextResult;
using XBRLConverter.Assertion.EvaluationResults;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.LogData;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula
{
    /// <summary>
    /// Subclasses provide EvaluateAssertion; the shared parts are arc collection in the
    /// constructor, fact selection, test evaluation and building results.
    /// </summary>
    public abstract class VariableSetAssertion : VariableSet
    {
        /// <summary>
        /// GetNumericIfAvailable deletes every match of this pattern from a test. If only
        /// whitespace is left, the test is treated as a bare chain of variable references joined by
        /// and/or, and numeric conversion is switched off for it.
        /// </summary>
        private const string nodeChecksInTestRegExpr = @"\(*((\(*\$+\w+\-*\w*)\)*)*\s+(and|or)*\)*";
        /// <summary>
        /// Pattern for chains of $-variables joined by arithmetic or comparison operators; the
        /// variables found in its matches are converted to numeric values before evaluation.
        /// </summary>
        private const string arifmeticExprRegEx = @"(?:\$+\w+\-*\w*)\w(?:\s*(\/|-|\*|=|\+)\s* (?:\$+\w+\-*\w*))+";

        /// <summary>
        /// Entry point each concrete assertion type implements; the log callback receives progress
        /// text.
        /// </summary>
        public abstract void EvaluateAssertion(FormulaProcessor formulaProcessor, Action<string> log);

        /// <summary>
        /// Every satisfied and unsatisfied message arc found in either constructor pass, in the
        /// order the arcs were met.
        /// </summary>
        public List<Arc> AssertionToMessageArcs { get; set; } = new List<Arc>();
        /// <summary>
        /// Stays null when no severity arc is found; a later severity arc replaces an earlier one,
        /// including one found in the locator pass.
        /// </summary>
        public MessageSeverity MessageSatisfiedSeverity { get; set; }
        public MessageSeverity MessageUnsatisfiedSeverity { get; set; }
        /// <summary>
        /// Filled from message arcs; BuildMessage4Expression compiles each of them when the test
        /// result is true.
        /// </summary>
        public List<Message> MessageSatisfied { get; set; } = new List<Message>();
        /// <summary>
        /// Compiled by BuildMessage4Expression when the test result is false.
        /// </summary>
        public List<Message> MessageUnsatisfied { get; set; } = new List<Message>();
        /// <summary>
        /// XPath test expression; it is also the cache key for the regex analysis helpers below.
        /// </summary>
        public string Test { get; set; }
        /// <summary>
        /// Maps a variable name to its fallback value. It has no initializer, so it must be
        /// assigned before EvaluateFactVariables meets a fact variable that has a fallback, or the
        /// Add calls there fail.
        /// </summary>
        internal Dictionary<string, XdmValue> VariableFallBack { get; set; }

        /// <summary>
        /// Variable names used by the test, followed by the precondition's names. They are computed
        /// on the first HandleNewCombinationExpression call and reused afterwards.
        /// </summary>
        private List<string> testVars;
        /// <summary>
        /// Computed together with testVars and only when a precondition exists; its names are
        /// appended to testVars, so a name used in both can appear twice.
        /// </summary>
        private List<string> precondVars;

        /// <summary>
        /// Order matters here. Attributes are read first because Id is needed later to find
        /// locators pointing at this assertion. Filters are collected only after all variables
        /// exist, because they are attached to the FactVariables gathered from the arcs.
        /// </summary>
        protected VariableSetAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, Taxonomy.DTS dts)
            : base(resourceAssertion, namespaces, dts)
        {
            // Sets Test, Id, AspectModel and ImplicitFiltering from the element's attributes
            // before any arc is examined.
            ReadDataFromResourseAttrs(resourceAssertion);
            // A test of just "." is turned into a comparison of the context item with zero, so the
            // result is a boolean.
            if (Test == ".")
            {
                Test = ". gt 0";
            }
            ExtendedLink extLinkOfResource = resourceAssertion.ExtendedLinkParent;
            var linkResources = extLinkOfResource.Resources;
            List<Arc> arcs;
            // Arcs whose from-label is this assertion inside its own extended link. If there are
            // none, arcs stays null and the group-filter step further down skips this list as
            // well.
            extLinkOfResource.DictArcs.TryGetValue(this.Label, out arcs);
            List<Resource> resourceInnerArcs;
            if (arcs != null)
            {
                // Each arc is handled by its arc role; roles not listed below are ignored in this
                // pass.
                foreach (var arc in arcs)
                {
                    if (arc.RoleType == ArcRole.arcRoleAssertionSatisfiedSeverity)
                    {
                        this.MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }
                    else if (arc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                    {
                        this.MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }
                    else if (arc.RoleType == ArcRole.arcRoleVariableSet)
                    {
                        // A failing variable-set arc is written to the console, and the remaining
                        // arcs still run. The VariableSet added before the failure stays in
                        // VariableSetArcs.
                        try
                        {
                            // Wraps the arc itself; its Variable is set below to the variable
                            // object built from the arc's target resource.
                            VariableSet variableSetArc = new VariableSet(arc, VariableSet.dts);
                            VariableSetArcs.Add(variableSetArc);
                            // The targets are the local resources stored under the arc's to-id
                            // plus those reached through the arc's locators, so variables defined
                            // in other documents are included.
                            extLinkOfResource.DictResource.TryGetValue(arc.ToId, out var resourceVariables);
                            if (resourceVariables == null)
                                resourceVariables = new List<Resource>();
                            resourceVariables.AddRange(this.GetResolvedResources(arc.ToLocators, extLinkOfResource));
                            foreach (Resource localVariable in resourceVariables)
                            {
                                // The three checks are independent, but a resource has one local
                                // name, so it yields at most one variable. When the arc reaches
                                // several resources, Variable ends up as the last one built.
                                if (localVariable.LocalName.Equals("parameter"))
                                {
                                    var newParameter = new Parameter(localVariable);
                                    this.Parameters.Add(newParameter);
                                    variableSetArc.Variable = newParameter;
                                }
                                if (localVariable.LocalName.Equals("factVariable"))
                                {
                                    var newFactVar = new FactVariable(localVariable);
                                    this.FactVariables.Add(newFactVar);
                                    variableSetArc.Variable = newFactVar;
                                }
                                if (localVariable.LocalName.Equals("generalVariable"))
                                {
                                    var newGeneralVariable = new GeneralVariable(localVariable);
                                    this.GeneralVariables.Add(newGeneralVariable);
                                    variableSetArc.Variable = newGeneralVariable;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("f16 err " + Label + "\n " + ex.Message);
                        }
                    }
                    else if (arc.RoleType == ArcRole.arcRoleVariableSetPrecondition)
                    {
                        // Uses the arc's direct resource, otherwise the first resource its
                        // locators resolve to. Only a precondition element is accepted, and a
                        // later precondition arc replaces an earlier one.
                        Resource preconditionResource = arc.ToResource ?? GetResolvedResources(arc.ToLocators, extLinkOfResource).FirstOrDefault();
                        if ((preconditionResource?.LocalName??"").Equals("precondition"))
                        {
                            this.Precondition = new Precondition(preconditionResource);
                        }
                    }
                    else if (arc.RoleType == ArcRole.arcRoleAssertionSatisfiedMessage)
                    {
                        // Satisfied messages are gathered like variables: local resources plus
                        // resolved locators. Only elements named message are kept and turned into
                        // Message objects.
                        this.AssertionToMessageArcs.Add(arc);
                        extLinkOfResource.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                        if (resourceInnerArcs == null)
                            resourceInnerArcs = new List<Resource>();
                        resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extLinkOfResource));
                        resourceInnerArcs = resourceInnerArcs.Where(res => res.LocalName.Equals("message")).ToList();
                        this.MessageSatisfied.AddRange(resourceInnerArcs.Select(res => new Message(res)));
                    }
                    else if (arc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                    {
                        // Same gathering as the satisfied branch, into the unsatisfied list.
                        this.AssertionToMessageArcs.Add(arc);
                        extLinkOfResource.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                        if (resourceInnerArcs == null)
                            resourceInnerArcs = new List<Resource>();
                        resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extLinkOfResource));
                        resourceInnerArcs = resourceInnerArcs.Where(res => res.LocalName.Equals("message")).ToList();
                        this.MessageUnsatisfied.AddRange(resourceInnerArcs.Select(res => new Message(res)));
                    }
                }
            }

            //try get variableSet arcs from Preconditions
            List<Arc> locatorArcs = null;
            // Second pass over every extended link of the linkbase document that holds the
            // assertion, to find arcs that start from locators referring to this assertion. These
            // arcs follow the same role rules, but nothing here catches exceptions, so a failure
            // ends construction.
            foreach (var extendedLink in ((LinkbaseDocument)extLinkOfResource.ParentDocument).ExtendedLinks)
            {
                // Matching uses HrefResourceId against Id, so the Id read from the attributes must
                // already be set.
                var ctestLocators = extendedLink.Locators.Where(loc => loc.HrefResourceId == this.Id).ToList();
                if (ctestLocators.Count > 0)
                {
                    var _extLinkResources = extendedLink.Resources;
                    foreach (var ctestLocator in ctestLocators)
                    {
                        // Arcs are looked up by the locator's label, because in that link the
                        // locator stands for the assertion.
                        extendedLink.DictArcs.TryGetValue(ctestLocator.Label, out locatorArcs);
                        if (locatorArcs != null)
                        {
                            foreach (var arc in locatorArcs)
                            {
                                if (arc.RoleType == ArcRole.arcRoleAssertionSatisfiedSeverity)
                                {
                                    this.MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }
                                else if (arc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                                {
                                    this.MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }
                                else if (arc.RoleType == ArcRole.arcRoleVariableSet)
                                {
                                    // Unlike the first pass, a failure while building these
                                    // variables is not caught here.
                                    VariableSet variableSetArc = new VariableSet(arc, VariableSet.dts);
                                    VariableSetArcs.Add(variableSetArc);
                                    extendedLink.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                                    if (resourceInnerArcs == null)
                                        resourceInnerArcs = new List<Resource>();
                                    resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extendedLink));
                                    foreach (Resource localVariable in resourceInnerArcs)
                                    {
                                        if (localVariable.LocalName.Equals("parameter"))
                                        {
                                            var newParameter = new Parameter(localVariable);
                                            this.Parameters.Add(newParameter);
                                            variableSetArc.Variable = newParameter;
                                        }
                                        if (localVariable.LocalName.Equals("factVariable"))
                                        {
                                            var newFactVar = new FactVariable(localVariable);
                                            this.FactVariables.Add(newFactVar);
                                            variableSetArc.Variable = newFactVar;
                                        }
                                        if (localVariable.LocalName.Equals("generalVariable"))
                                        {
                                            var newGeneralVariable = new GeneralVariable(localVariable);
                                            this.GeneralVariables.Add(newGeneralVariable);
                                            variableSetArc.Variable = newGeneralVariable;
                                        }
                                    }
                                }
                                else if (arc.RoleType == ArcRole.arcRoleVariableSetPrecondition)
                                {
                                    Resource preconditionResource = arc.ToResource ?? GetResolvedResources(arc.ToLocators, extendedLink).FirstOrDefault();
                                    if ((preconditionResource?.LocalName??"").Equals("precondition"))
                                    {
                                        this.Precondition = new Precondition(preconditionResource);
                                    }
                                }
                                else if (arc.RoleType == ArcRole.arcRoleAssertionSatisfiedMessage)
                                {
                                    this.AssertionToMessageArcs.Add(arc);
                                    extendedLink.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                                    if (resourceInnerArcs == null)
                                        resourceInnerArcs = new List<Resource>();
                                    resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extendedLink));
                                    resourceInnerArcs = resourceInnerArcs.Where(res => res.LocalName.Equals("message")).ToList();
                                    this.MessageSatisfied.AddRange(resourceInnerArcs.Select(res => new Message(res)));
                                }
                                else if (arc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                                {
                                    this.AssertionToMessageArcs.Add(arc);
                                    extendedLink.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                                    if (resourceInnerArcs == null)
                                        resourceInnerArcs = new List<Resource>();
                                    resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extendedLink));
                                    resourceInnerArcs = resourceInnerArcs.Where(res => res.LocalName.Equals("message")).ToList();
                                    this.MessageUnsatisfied.AddRange(resourceInnerArcs.Select(res => new Message(res)));
                                }
                            }
                        }
                    }
                }
            }

            // Kept outside the loop so the catch block can name the fact variable that failed.
            string currentFactVarName = string.Empty;
            // Each fact variable has its own try, so an exception stops filter collection only
            // for the variable that failed.
            foreach (FactVariable factVar in this.FactVariables)
            {
                try
                {
                    currentFactVarName = factVar.Id;
                    // Filter arcs start from the variable's own label inside the extended link in
                    // which the variable was defined.
                    factVar.ExtLink.DictArcs.TryGetValue(factVar.Label, out var _tmpArcs);
                    if (_tmpArcs != null)
                    {
                        foreach (var filterArc in _tmpArcs)
                        {
                            if (filterArc.RoleType == ArcRole.arcRoleVariableFilter)
                            {
                                factVar.ExtLink.DictResource.TryGetValue(filterArc.ToId, out var filterResources);
                                if (filterResources == null)
                                    filterResources = new List<Resource>();
                                filterResources.AddRange(this.GetResolvedResources(filterArc.ToLocators, factVar.ExtLink));
                                foreach (var filterResource in filterResources)
                                {
                                    // Each resolved resource becomes one Filter. The filter and
                                    // its arc are added as a pair, so Filters and
                                    // VariableFilterArcs grow in step with matching indexes.
                                    Filter filterResult = Filter.CreateFilter(filterArc, filterResource, this, VariableSet.dts, factVar);
                                    factVar.Filters.Add(filterResult);
                                    factVar.VariableFilterArcs.Add(filterArc);
                                }
                            }
                        }
                    }

                    //try get filters for variables from preconditions
                    //http://www.xbrl.org/Specification/variable-set/REC-2018-08-29/variable-set-REC-2018-08-29.html#section-6720
                    //see § 6.7.20.
                    string hrefOfVariableLocators = "#" + factVar.Id;
                    // Looks through all extended links of the assertion's document for locators
                    // whose href is "#" plus the variable's id. Arcs from those locators can add
                    // more filters to the same variable.
                    foreach (var extendedLink in ((LinkbaseDocument)extLinkOfResource.ParentDocument).ExtendedLinks)
                    {
                        foreach (var variableLocator in extendedLink.Locators.Where(loc => loc.Href == hrefOfVariableLocators))
                        {
                            extendedLink.DictArcs.TryGetValue(variableLocator.Label, out locatorArcs);
                            if (locatorArcs != null)
                            {
                                foreach (var arc in locatorArcs)
                                {
                                    if (arc.RoleType == ArcRole.arcRoleVariableFilter)
                                    {
                                        extendedLink.DictResource.TryGetValue(arc.ToId, out resourceInnerArcs);
                                        if (resourceInnerArcs == null)
                                            resourceInnerArcs = new List<Resource>();
                                        resourceInnerArcs.AddRange(this.GetResolvedResources(arc.ToLocators, extendedLink));
                                        foreach (var resource in resourceInnerArcs)
                                        {
                                            // Same pairing as above: one filter and its arc for
                                            // every resource the arc reaches.
                                            Filter filterResult = Filter.CreateFilter(arc, resource, this, VariableSet.dts, factVar);
                                            factVar.Filters.Add(filterResult);
                                            factVar.VariableFilterArcs.Add(arc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("FactVariable build " + Label + " FactId=" + currentFactVarName + "\n " + ex.Message);
                }
            }

            // Group filters attach to the assertion as a whole, not to a single variable. They are
            // built with no fact variable, and EvaluateFactVariables applies them to all facts
            // before per-variable filtering.
            if (arcs != null)
            {
                foreach (var arc in arcs)
                {//get filters for variableSet => Contexts and Unit
                    if (arc.RoleType == ArcRole.arcRoleVariableSetFilter)
                    {
                        // Only the first resolved resource is used when the arc has no direct
                        // resource; if nothing resolves, the arc is skipped.
                        Resource res = arc.ToResource ?? GetResolvedResources(arc.ToLocators, resourceAssertion.ExtendedLinkParent).FirstOrDefault();
                        if (res != null)
                        {
                            this.GroupFilters.Add(Filter.CreateFilter(arc, res, this, VariableSet.dts, null));
                        }
                    }
                }
            }
            //try get filters for variableSet from preconditions
            foreach (var extendedLink in ((LinkbaseDocument)extLinkOfResource.ParentDocument).ExtendedLinks)
            {
                // Same group-filter lookup through locators in the document's extended links. Here
                // the href string is matched, while the severity and message pass above matched
                // HrefResourceId.
                foreach (var contextTestLocator in extendedLink.Locators.Where(loc => loc.Href == "#" + this.Id))
                {
                    extendedLink.DictArcs.TryGetValue(contextTestLocator.Label, out locatorArcs);
                    if (locatorArcs != null)
                    {
                        foreach (var arc in locatorArcs)
                        {//get filters for variableSet => Contexts and Unit
                            if (arc.RoleType == ArcRole.arcRoleVariableSetFilter)
                            {
                                Resource res = arc.ToResource ?? GetResolvedResources(arc.ToLocators, extendedLink).FirstOrDefault();
                                if (res != null)
                                {
                                    this.GroupFilters.Add(Filter.CreateFilter(arc, res, this, VariableSet.dts, null));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attributes are matched by local name only, whatever their namespace. Attributes not
        /// named here are ignored.
        /// </summary>
        private void ReadDataFromResourseAttrs(Resource resourceAssertion)
        {
            foreach (var xatt in resourceAssertion.ResourceXElement.Attributes())
            {
                if (xatt.Name.LocalName.Equals("aspectModel"))
                {
                    this.AspectModel = xatt.Value;
                }
                else if (xatt.Name.LocalName.Equals("implicitFiltering")) //не имеет смысла, т.к. все равно используем 14 xpath
                {
                    // The schema boolean values "true", "false", "1" and "0" are accepted, ignoring
                    // case. Any other value throws and stops construction.
                    this.ImplicitFiltering = XmlConvert.ToBoolean(xatt.Value.ToLowerInvariant()); //see  2.9.3.2.1.2	Total Explicit Dimension Information Set
                }
                else if (xatt.Name.LocalName.Equals("test"))
                {
                    this.Test = xatt.Value;
                }
                else if (xatt.Name.LocalName.Equals("id"))
                {
                    this.Id = xatt.Value;
                }
            };
        }

        /// <summary>
        /// Three stages: group filters narrow all facts, a dependency graph fixes the variable
        /// order, and each fact variable is then filtered and bound as single items or as grouped
        /// sequences. Fallback values are recorded along the way.
        /// </summary>
        internal void EvaluateFactVariables(
            Dictionary<string, List<FactItem>> variableItems,
            Dictionary<string, List<List<FactItem>>> variableSequences)
        {
            // Starts from every fact in the instance. Each fact is cast with as, so a fact that is
            // not a FactItem becomes a null entry.
            List<FactItem> factItemsWithValues = new List<FactItem>(InstanceDocument.Instance.Facts.Select(f => f as FactItem));
            // Group filters run one after another, and each one sees only what the previous one
            // kept.
            foreach (Filter filter in GroupFilters)
            {
                factItemsWithValues = filter.EvaluateFilter(this, factItemsWithValues, VariableSet.dts);
            }

            // Fills the shared dependency graph so that variables referenced by other variables or
            // by filters are evaluated first.
            AddVertices(dependencyGraph);
            AddEdges(dependencyGraph);

            // Resolution starts from vertices with no incoming edges. The same resolved and
            // unresolved lists are passed by ref to every call, so results from all roots build up
            // into one order.
            List<Vertex> verticesInDegreeZero = dependencyGraph.GetVerticesInDegreeZero().ToList();
            List<Vertex> resolved = new List<Vertex>();
            List<Vertex> unresolved = new List<Vertex>();
            foreach (Vertex vertex in verticesInDegreeZero)
            {
                dependencyGraph.DependencyResolve(vertex, ref resolved, ref unresolved, false);
            }

            int order = 0;
            Dictionary<Vertex, Tuple<List<FactItem>, FactVariable>> kvList = new Dictionary<Vertex, Tuple<List<FactItem>, FactVariable>>();
            foreach (Vertex v in resolved)//в таком порядке будем вычислять факты для переменных и складувать в соответсв. словари, чтобы иметь возможность вычислить variableRefs в параметрах переменных и фильтрах
            {
                // Vertices for parameters and general variables are resolved too but skipped here,
                // because only fact variables select facts.
                Variable variable = GetVariable(v.name, this);
                if (variable is FactVariable factVariable)
                {
                    // Each fact variable filters the facts that passed the group filters, not the
                    // whole instance.
                    List<FactItem> factVariableItems = FilteringFacts(this, variable as FactVariable, factItemsWithValues);
                    kvList.Add(v, new Tuple<List<FactItem>, FactVariable>(factVariableItems, factVariable));
                    // The number of matching facts is stored on the vertex as its weight.
                    v.myWeight = factVariableItems.Count;
                    if (!factVariable.BindAsSequence)
                    {
                        // When a name occurs again, the first binding is kept and the later one is
                        // ignored.
                        if (!variableItems.ContainsKey(v.name))
                        {
                            variableItems.Add(v.name, factVariableItems);
                        }
                    }
                    else
                    {
                        var sequences = new List<List<FactItem>>();
                        EvaluateSourceSequence(factVariable, factVariableItems, sequences);
                        // Sequence-bound variables are split into groups. Dictionary.Add throws if
                        // the name is already present.
                        variableSequences.Add(v.name, sequences);
                    }

                    // Fallback handling: "()" means an empty sequence, a preset FallbackValue is
                    // used as an atomic value, and anything else is evaluated as XPath.
                    if (!string.IsNullOrEmpty(factVariable.FallbackString))
                    {
                        if (factVariable.FallbackString == "()")
                        {
                            VariableFallBack.Add(v.name, XdmEmptySequence.Instance);
                            continue;
                        }
                        else if (factVariable.FallbackValue != null)
                        {
                            VariableFallBack.Add(v.name, new XdmAtomicValue(factVariable.FallbackValue.Value));
                            continue;
                        }
                        // The fallback expression is evaluated against the instance root with no
                        // variables bound, and its string result is stored as an atomic value.
                        string fallbackResult = XPath2ExpressionFactory.Instance
                            .GetExpression(factVariable.FallbackString)
                            .EvaluateExpression<string>(
                                XPath2ExpressionContextFactory.Instance.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root),
                                new List<IExpressionVariable>()
                            );
                        VariableFallBack.Add(v.name, new XdmAtomicValue(fallbackResult));
                    }
                }
            }

            // From here the two parameters refer to new local dictionaries, so the entries added
            // below are not seen by the caller. The lasting effect of this loop is the two
            // evaluation-order maps.
            variableItems = new Dictionary<string, List<FactItem>>();
            variableSequences = new Dictionary<string, List<List<FactItem>>>();

            // order counts only fact variables and is shared by both order maps. For resolved [a:
            // single fact, p: parameter, b: sequence fact], a gets items order 0 and b gets
            // sequences order 1.
            foreach (Vertex v in resolved)
            {
                if (kvList.ContainsKey(v))
                {
                    var l = kvList[v];
                    var factVariableItems = l.Item1;
                    var factVariable = l.Item2;
                    if (!((FactVariable)factVariable).BindAsSequence)
                    {
                        variableItems.Add(v.name, factVariableItems);
                        variableItemsEvaluationOrders.Add(order, v.name);
                    }
                    else
                    {
                        var sequences = new List<List<FactItem>>();
                        EvaluateSourceSequence(factVariable, factVariableItems, sequences);
                        variableSequences.Add(v.name, sequences);
                        variableSequencesEvaluationOrders.Add(order, v.name);
                    }
                    order++;
                }
            }
        }

        /// <summary>
        /// Splits the matched facts into groups that agree on every aspect the filters do not
        /// cover. Each call builds one group from the first item, then recurses on the items left
        /// over. An empty list produces no groups.
        /// </summary>
        private void EvaluateSourceSequence(
            FactVariable factVariable,
            List<FactItem> factVariableItems,
            List<List<FactItem>> sequences)
        {
            // When the filters cover all aspects, every matched fact forms one group.
            if (factVariable.AspectsCoveredInFilter.Contains("all"))
            {
                sequences.Add(factVariableItems);
                return;
            }

            List<FactItem> unusedItems = new List<FactItem>(factVariableItems);
            // The outer loop runs once because of the break: item 0 is the seed. For items A, B, C
            // where only A and C match, the groups are [A, C] and then [B].
            for (int i = 0; i < factVariableItems.Count; i++)
            {
                var firstItem = factVariableItems[i];
                List<FactItem> group = new List<FactItem> { firstItem };

                unusedItems.Remove(firstItem);
                for (int j = 0; j < factVariableItems.Count; j++)
                {
                    var currentItem = factVariableItems[j];
                    // Compares the seed with every other item on the aspects the filters leave
                    // uncovered; both variable arguments are the same variable.
                    if (firstItem != currentItem && MatchUncoveredAspect(firstItem, currentItem, this, factVariable, factVariable))
                    {
                        group.Add(currentItem);
                        unusedItems.Remove(currentItem);
                    }
                }
                sequences.Add(group);
                break;
            }
            // Items not placed in a group are grouped in a new call, so the recursion depth equals
            // the number of groups.
            if (unusedItems.Count > 0)
            {
                EvaluateSourceSequence(factVariable, unusedItems, sequences);
            }
        }

        /// <summary>
        /// Fills one variable's details for the result log. These are the label role, variable id,
        /// element name, concept, context, normalized value, unit and, if enabled, a label. The
        /// record is then appended to the result.
        /// </summary>
        private void AddVariableInfoToEvaluationResult(
            AssertionEvaluationResult evaluationResult,
            LogAssertionVariableData currentVariable,
            FactItem usedFact)
        {
            // The standard label role is the default, and forever and duration contexts keep it.
            // Only instant contexts can switch to a period start or period end role.
            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";
            if (usedFact.ContextRef != null)
            {
                if (usedFact.ContextRef.IsForeverPeriod)
                {
                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";
                }
                else if (usedFact.ContextRef.IsDurationPeriod)
                {
                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";
                }
                else if (usedFact.ContextRef.IsInstantPeriod)
                {
                    // Finds the variable-set arc with this variable's name, then the fact variable
                    // that arc points to. That variable's period filters decide the role, and the
                    // last matching filter wins.
                    foreach (var vs in VariableSetArcs)
                    {
                        if (vs.Name == currentVariable.Name)
                        {
                            foreach (var item in FactVariables)
                            {
                                if (item.Label == vs.To)
                                {
                                    foreach (var filterElem in item.Filters)
                                    {
                                        if (filterElem is InstantDurationFilter instFilter)
                                        {
                                            // An instant-duration filter picks the role from its
                                            // boundary; other boundary values leave the role
                                            // unchanged.
                                            switch (instFilter.Boundary)
                                            {
                                                case "start":
                                                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                                    break;
                                                case "end":
                                                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                                    break;
                                            }
                                        }
                                        else if (filterElem is PeriodStartFilter periodStartFilter)
                                        {
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                        }
                                        else if (filterElem is PeriodEndFilter periodEnfFilter)
                                        {
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                        }
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // Taken from the first variable-set arc with the same name; the id is null when no arc
            // has that name.
            currentVariable.Id = this.VariableSetArcs.FirstOrDefault(x => x.Name == currentVariable.Name)?.Variable.Id;
            // The first child of the fact's XML node supplies the element name and the prefix
            // passed on to the concept data.
            XmlNode defaultVar = usedFact?.FactElementXmlNode?.FirstChild;
            if (defaultVar != null)
            {
                currentVariable.LocalElementId = defaultVar.Name;
            }
            currentVariable.Concept.LoadData(usedFact.Concept, defaultVar != null ? defaultVar.Prefix : null);
            currentVariable.Context.LoadData(usedFact.ContextRef);

            try
            {
                // Fallback facts have no instance node, so their raw Value is used. Other facts
                // use the string of the first item of their XDM value. If that throws, the raw
                // Value is used instead.
                string val = usedFact.IsFallback ? usedFact.Value : usedFact.GetXdmValue().GetList().FirstOrDefault()?.StringValue;
                currentVariable.Value = NormalizeVariableValue(val);
            }
            catch (Exception e)
            {
                Console.WriteLine("Ошибка получения значения из " + usedFact.Value, e);
                currentVariable.Value = NormalizeVariableValue(usedFact.Value);
            }

            currentVariable.UnitName = usedFact.UnitRefName;

            if (VariableSet.dts.ShowLabels)
            {
                EvaluateLabel(currentVariable);
            }

            evaluationResult.Variables.Add(currentVariable);
        }

        /// <summary>
        /// An empty sequence or null becomes "". Plain text is returned unchanged. An XML fragment
        /// becomes its root element holding only its escaped text:
        /// "&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;c&gt;2&lt;/c&gt;&lt;/a&gt;" becomes
        /// "&lt;a&gt;12&lt;/a&gt;". Attributes and child tags are dropped, and text that does not
        /// parse is returned as it is.
        /// </summary>
        private static string NormalizeVariableValue(string value)
        {
            if (value == null || value == "Saxon.Api.XdmEmptySequence")
                return "";

            if (!value.TrimStart().StartsWith("<", StringComparison.Ordinal))
                return value;

            try
            {
                XElement xElement = XElement.Parse(value);
                // The prefix comes from the parsed element's own namespace declarations; with no
                // prefix, only the local name is used.
                string prefix = xElement.GetPrefixOfNamespace(xElement.Name.Namespace);
                string normalizedName = string.IsNullOrEmpty(prefix) ? xElement.Name.LocalName : prefix + ":" + xElement.Name.LocalName;
                return $"<{normalizedName}>{System.Security.SecurityElement.Escape(xElement.Value) ?? string.Empty}</{normalizedName}>";
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Concept ids use "_" where names use ":", so "p:Name" is looked up as "p_Name". When the
        /// id lookup gives no qname, a linear search by concept name is tried. If both fail, Label
        /// is left unchanged.
        /// </summary>
        private static void EvaluateLabel(LogAssertionVariableData variableData)
        {
            string variableDataName = variableData.Name.Replace(':', '_');
            dts.conceptById.TryGetValue(variableDataName, out Concept concept);

            string qname = concept?.Qname.ToString();
            if (!String.IsNullOrEmpty(qname))
            {
                variableData.Label = dts.TaxonomyInfo.GetConceptLabelByConceptName(qname);
                return;
            }

            qname = dts.Concepts.FirstOrDefault(e => e.Name == variableDataName)?.Qname.ToString();
            if (!String.IsNullOrEmpty(qname))
            {
                variableData.Label = dts.TaxonomyInfo.GetConceptLabelByConceptName(qname);
            }
        }

        /// <summary>
        /// Evaluates one fact combination. Variables with several values split it into separate
        /// bindings, and each binding runs the precondition and then the test. k grows by one for
        /// each test that is evaluated. The method returns false on the first exception, after
        /// logging it and counting it as not satisfied.
        /// </summary>
        protected bool HandleNewCombinationExpression(FormulaProcessor formulaProcessor, ref int k, FactItem[] usedFacts)
        {
            IExpressionContextFactory expressionContextFactory = XPath2ExpressionContextFactory.Instance;

            IExpressionFactory xPath2ExpressionFactory = XPath2ExpressionFactory.Instance;
            // The shared factory receives this assertion's namespace bindings before any
            // expression is parsed.
            xPath2ExpressionFactory.Namespaces = namespaces;
            bool getNumericIfAvailable4Precondition = false;
            bool getNumericIfAvailable4Assertion = false;
            HashSet<string> varsInArifmeticExpressionPrecondition = new HashSet<string>();
            HashSet<string> varsInArifmeticExpressionAssertion = new HashSet<string>();
            // Variable names are parsed once per instance, so a later change to Test or to the
            // precondition's test is not picked up here.
            if (testVars == null)
            {
                testVars = Test.GetVaribles();
                if (this.Precondition != null)
                {
                    if(precondVars == null)
                    {
                        precondVars = this.Precondition.Test.GetVaribles();
                        testVars.AddRange(precondVars);
                    }
                }
            }

            // Starts with one empty binding. Each variable is then either added to every binding
            // or multiplies the number of bindings.
            List<List<IExpressionVariable>> factVariablesList = new()
            {
                new List<IExpressionVariable>()
            };
            // Turns the fact combination into expression variables; GetVariableVals4Expression
            // then supplies values for the names that the test and precondition use.
            List<IExpressionVariable> combinationVars = GetListExpresssionVarsFromCartesianProduct(usedFacts);
            //now we need cartesian product by variables => need create list => possed all of values for all users 
            //and do cartesian product (current combination must testing for all values from variables)
            foreach (var iexpVar in GetVariableVals4Expression(testVars, combinationVars, false))
            {
                if (iexpVar.BindAsSequence == false)
                {
                    if (iexpVar is XPath2ExpressionVariable<FactItem> xpathVar)
                    {
                        XdmValue xdmValie = xpathVar.Value.GetXdmValue();
                        // A single-bound variable whose value holds several items copies each
                        // binding once per item. Starting from 1 binding, a $a with 3 items gives
                        // 3 bindings, and a $b with 2 items then gives 6.
                        if (xdmValie.Count > 1)
                        {
                            List<List<IExpressionVariable>> newFactVariables = new List<List<IExpressionVariable>>(factVariablesList);
                            factVariablesList.Clear();
                            foreach (var factVars in newFactVariables)
                            {
                                foreach (XdmItem item in xdmValie)
                                {
                                    if (item is XdmItem xdmItemValue)
                                    {
                                        List<IExpressionVariable> factVariables = new List<IExpressionVariable>(factVars)
                                    {
                                        new XPath2ExpressionVariable<FactItem>(
                                            iexpVar.Name,
                                            new FactItem(xdmItemValue),
                                            iexpVar.BindAsSequence
                                        )
                                    };
                                        factVariablesList.Add(factVariables);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With zero or one item, the variable is added unchanged to every
                            // binding.
                            foreach (List<IExpressionVariable> factVariables in factVariablesList)
                            {
                                factVariables.Add(iexpVar);
                            }
                        }
                        continue;
                    }
                }
                // Sequence-bound variables, and variables that are not fact-item variables, are
                // added whole to every binding.
                foreach (var factVariables in factVariablesList)
                {
                    factVariables.Add(iexpVar);
                }
            }

            // Each binding is evaluated separately. When the precondition is false, the test is
            // skipped, no result is built and k stays the same.
            foreach (var factVariables in factVariablesList)
            {
                bool evaluateTestResult = true;
                if (this.Precondition != null)
                {
                    try
                    {
                        IExpression testExpr = xPath2ExpressionFactory.GetExpression(this.Precondition.Test);
                        // Both analyses are cached by expression text, so each distinct test
                        // string is only scanned once.
                        varsInArifmeticExpressionPrecondition = GetVarsInArifmetciExpression(this.Precondition.Test);
                        getNumericIfAvailable4Precondition = GetNumericIfAvailable(this.Precondition.Test);
                        var preconditionExprsVars = factVariables;
                        // Fact variables are converted to numeric ones: all of them if the test
                        // counts as numeric, otherwise only those used in arithmetic. The last
                        // constructor argument records whether any arithmetic variables were
                        // found.
                        if (getNumericIfAvailable4Precondition || varsInArifmeticExpressionPrecondition.Count > 0)
                        {
                            preconditionExprsVars = preconditionExprsVars
                                .Select(p =>
                                    {
                                        if (!(p is XPath2ExpressionVariableNumeric) && p is XPath2ExpressionVariable<FactItem> xpathVar
                                            && (getNumericIfAvailable4Precondition || varsInArifmeticExpressionPrecondition.Contains(p.Name)))
                                        {
                                            IExpressionVariable ievNumeric = new XPath2ExpressionVariableNumeric(
                                                    p.Name, xpathVar.Value, p.BindAsSequence, varsInArifmeticExpressionPrecondition.Count > 0
                                            );
                                            return ievNumeric;
                                        }
                                        return p;
                                    })
                                .ToList();
                            //handle numerical values to "bind as sequence":
                            preconditionExprsVars = GetVarsWithNumericSequences(preconditionExprsVars);
                        }
                        // The context item is the root of the instance document.
                        evaluateTestResult = testExpr
                            .EvaluateExpression<bool>(
                                expressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root),
                                preconditionExprsVars
                            );
                    }
                    catch (Exception ex)
                    {
                        // A precondition that throws ends the whole call: the remaining bindings
                        // are not evaluated, and false is returned.
                        formulaProcessor.LogAssertionException(this, ex, "Assertion:" + this.Precondition.Test + " \n message:" + ex.Message);
                        formulaProcessor.assertionsNotSatisfied++;
                        return false;
                    }
                }

                bool evaluateResult = false;
                if (evaluateTestResult)
                {
                    try
                    {
                        // Same numeric preparation as for the precondition, using the analysis of
                        // the assertion's own test.
                        varsInArifmeticExpressionAssertion = GetVarsInArifmetciExpression(Test);
                        getNumericIfAvailable4Assertion = GetNumericIfAvailable(Test);
                        IExpression testExpr = xPath2ExpressionFactory.GetExpression(Test);
                        var expressionVariables = factVariables;
                        if (getNumericIfAvailable4Assertion || varsInArifmeticExpressionAssertion.Count > 0)
                        {
                            expressionVariables = expressionVariables
                                .Select(p =>
                                {
                                    if (!(p is XPath2ExpressionVariableNumeric) && p is XPath2ExpressionVariable<FactItem> xpathVar
                                        && (getNumericIfAvailable4Assertion || varsInArifmeticExpressionAssertion.Contains(p.Name)))
                                    {
                                        IExpressionVariable ievNumeric = new XPath2ExpressionVariableNumeric(
                                                p.Name, xpathVar.Value, p.BindAsSequence, varsInArifmeticExpressionAssertion.Count > 0
                                        );
                                        return ievNumeric;
                                    }
                                    return p;
                                })
                                .ToList();
                            //handle numerical values to "bind as sequence":
                            expressionVariables = GetVarsWithNumericSequences(expressionVariables);
                        }
                        evaluateResult = testExpr
                            .EvaluateExpression<bool>(
                                expressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root),
                                expressionVariables
                            );
                    }
                    catch (Exception ex)
                    {
                        // A test that throws is recorded as a not satisfied result with the error
                        // message, and later combinations are not tried.
                        formulaProcessor.LogAssertionException(this, ex, "Assertion:" + Test + " \n message:" + ex.Message);
                        formulaProcessor.assertionsNotSatisfied++;
                        return false;
                    }
                    if (getNumericIfAvailable4Assertion)
                    {
                        combinationVars = GetListExpresssionVarsFromCartesianProduct(usedFacts);
                    }

                    // One evaluation result per binding is built, counted and reported.
                    BuildMessage4Expression(evaluateResult, formulaProcessor, factVariables);

                    k++;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds every sequence-bound variable as a numeric variable over a flat list of
        /// converted items. Null values are skipped. Single-bound variables pass through unchanged,
        /// and the order of the list is kept.
        /// </summary>
        private List<IExpressionVariable> GetVarsWithNumericSequences(List<IExpressionVariable> vars)
        {
            List<IExpressionVariable> varsConverted = new List<IExpressionVariable>();
            foreach (var v in vars)
            {
                if (v.BindAsSequence)
                {
                    List<XdmItem> newSequence = new List<XdmItem>();
                    foreach (XdmValue xdmValue in v.GetXdmValue())
                    {
                        if (xdmValue != null)
                        {
                            newSequence.AddRange(xdmValue.TryConvertToDecimal(v.BindAsSequence, true));
                        }
                    }
                    var newFactItem = new FactItem(new XdmValue(newSequence));
                    varsConverted.Add(
                        new XPath2ExpressionVariableNumeric(v.Name, newFactItem, v.BindAsSequence, false)
                        );
                }
                else
                {
                    varsConverted.Add(v);
                }
            }
            return varsConverted;
        }

        /// <summary>
        /// Shared by all instances and keyed by exact test text; an entry is added only once, when
        /// a test is first analysed.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> exprToVarsInArifmetciExpression = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Collects the distinct variable names found in every arithmetic match of the test.
        /// </summary>
        private HashSet<string> GetVarsInArifmetciExpression(string test)
        {
            HashSet<string> varsInExpr;
            if (exprToVarsInArifmetciExpression.TryGetValue(test, out varsInExpr))
            {
                return varsInExpr;
            }
            varsInExpr = new HashSet<string>();

            Match m = Regex.Match(test, arifmeticExprRegEx);
            while (m.Success)
            {
                foreach (var v in m.Value.GetVaribles())
                {
                    if (!varsInExpr.Contains(v))
                    {
                        varsInExpr.Add(v);
                    }
                }
                m = m.NextMatch();
            }
            exprToVarsInArifmetciExpression.Add(test, varsInExpr);
            return varsInExpr;
        }

        /// <summary>
        /// Cache shared by all instances and keyed by exact test text.
        /// </summary>
        private static readonly Dictionary<string, bool> exprToGetNumericIfAvailable = new Dictionary<string, bool>();
        /// <summary>
        /// Returns false when the test, ignoring case, contains matches, /text(), string(,
        /// xfi:scenario( or "some ", or when it is only a chain of variable checks. For example,
        /// "string($a) eq 'x'" returns false, so its values stay as strings.
        /// </summary>
        private bool GetNumericIfAvailable(string test)
        {
            bool getNumericIfAvailable;
            if (exprToGetNumericIfAvailable.TryGetValue(test, out getNumericIfAvailable))
            {
                return getNumericIfAvailable;
            }
            getNumericIfAvailable = !(test.ToLower().Contains("matches")
                                || test.ToLower().Contains("/text()")
                                || test.ToLower().Contains("string(")
                                || test.ToLower().Contains("xfi:scenario(")
                                || test.ToLower().Contains("some ")
                                || string.IsNullOrWhiteSpace(Regex.Replace(test, nodeChecksInTestRegExpr, String.Empty)));
            exprToGetNumericIfAvailable.Add(test, getNumericIfAvailable);
            return getNumericIfAvailable;
        }

        /// <summary>
        /// Builds one evaluation result. It updates the satisfied or unsatisfied counter and takes
        /// the matching severity and messages. It adds a record for every bound fact and, for
        /// existence assertions, the filtered concept names. Finally it logs the result and passes
        /// it on.
        /// </summary>
        protected void BuildMessage4Expression(
            bool evaluateResult,
            FormulaProcessor formulaProcessor,
            List<IExpressionVariable> factVars
            )
        {
            AssertionEvaluationResult evaluationResult = new AssertionEvaluationResult
            {
                Id = this.Id,
                Test = this.Test,
                IsSatisfied = evaluateResult
            };

            List<Message> satisfied_unsatisfied_messages;
            MessageSeverity tax_def_severity;
            if (evaluateResult == true)
            {
                formulaProcessor.assertionsSatisfied++;
                tax_def_severity = MessageSatisfiedSeverity;
                satisfied_unsatisfied_messages = MessageSatisfied;
            }
            else
            {
                formulaProcessor.assertionsNotSatisfied++;
                tax_def_severity = MessageUnsatisfiedSeverity;
                satisfied_unsatisfied_messages = MessageUnsatisfied;
            }

            // With no severity arc, the taxonomy severity id and title are left unset.
            if (tax_def_severity != null)
            {
                evaluationResult.TaxonomySeverityId = tax_def_severity.HrefResourceId;
                evaluationResult.TaxonomySeverityTitle = tax_def_severity.Title;
            }

            // Every message is compiled against the same variable bindings that produced the
            // result; null entries are skipped.
            foreach (Message am in satisfied_unsatisfied_messages)
            {
                if (am != null)
                {
                    TaxonomyMessage taxonomyMessage = new DefaultMessage(CompileMessage4Expression(am, factVars));
                    evaluationResult.Messages.Add(taxonomyMessage);
                }
            }
            // For each fact binding: a sequence-bound variable logs every original fact of its
            // sequence. Otherwise the first stored sequence whose context names all occur as
            // substrings of the bound value is logged. If neither applies, the bound fact alone is
            // logged.
            foreach (var fv in factVars)
            {
                if (fv is XPath2ExpressionVariable<FactItem> fact)
                {
                    if (variableSequences.ContainsKey(fv.Name)
                            && factXdmArrayToOriginalSequenceFacts.TryGetValue(fact.Value, out List<FactItem> items))
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            LogAssertionVariableData varData = new LogAssertionVariableData(fv.Name);
                            AddVariableInfoToEvaluationResult(evaluationResult, varData, items[i]);
                        }
                    }
                    else if (factXdmArrayToOriginalSequenceFacts.Values.FirstOrDefault(
                                x => x.All(y => fact.Value.Value.Contains(y.ContextRefName)))
                            is List<FactItem> values
                        )
                    {
                        for (int i = 0; i < values.Count; i++)
                        {
                            LogAssertionVariableData varData = new LogAssertionVariableData(fv.Name);
                            AddVariableInfoToEvaluationResult(evaluationResult, varData, values[i]);
                        }
                    }
                    else
                    {
                        LogAssertionVariableData varData = new LogAssertionVariableData(fv.Name);
                        AddVariableInfoToEvaluationResult(evaluationResult, varData, fact.Value);
                    }
                }
            }
            
            // For existence assertions, each concept name in the concept-name filters is also
            // logged as a variable. The name is used as both its name and element id.
            if (this is ExistenceAssertion)
            {
                foreach (FactVariable fv in FactVariables)
                {
                    foreach (var f in fv.Filters)
                    {
                        if (f is ConceptNameFilter cnf)
                        {
                            foreach (var qname in cnf.ConceptNameValues)
                            {
                                var varData = new LogAssertionVariableData(qname)
                                {
                                    LocalElementId = qname
                                };
                                if (VariableSet.dts.ShowLabels)
                                {
                                    EvaluateLabel(varData);
                                }
                                evaluationResult.Variables.Add(varData);
                            }
                        }
                    }
                }
            }
            
            // Every result is logged, whether it is satisfied or not.
            formulaProcessor.LogAssertionEvaluationResult(this, evaluationResult);
            if (!evaluationResult.IsSatisfied)
            {
                // Satisfied results are appended only when notifications are turned on.
                formulaProcessor.AddFailure(evaluationResult);
            }
            else
            {
                if (formulaProcessor.showNotifications)
                {
                    formulaProcessor.EvaluationResults.Errors.Add(evaluationResult);
                }
            }
        }

        /// <summary>
        /// Replaces each {...} placeholder with the string result of the XPath expression inside
        /// it. For example, "Total {$a}" with $a equal to 100 becomes "Total 100". A placeholder
        /// that fails is left as written, and the remaining placeholders are still processed.
        /// </summary>
        private string CompileMessage4Expression(Message assertionMessage, List<IExpressionVariable> factVars)
        {
            IExpressionContextFactory expressionContextFactory = XPath2ExpressionContextFactory.Instance;
            IExpressionFactory xPath2ExpressionFactory = XPath2ExpressionFactory.Instance;

            xPath2ExpressionFactory.Namespaces = namespaces;

            string msgContent = assertionMessage.Content;
            // Matches are taken from the original text, so replacements do not change which
            // placeholders are found. Each match ends at its first closing brace.
            Match m0 = Regex.Match(msgContent, @"\{[^}]*\}");
            while (m0.Success == true)
            {
                string msgExprToken = m0.Value.Replace("{", "").Replace("}", "");
                try
                {

                    IExpression messageExpr = xPath2ExpressionFactory
                        .GetExpression(msgExprToken);
                    // The resolved variable list replaces factVars and is carried forward to the
                    // following placeholders.
                    factVars = GetVariableVals4Expression(messageExpr.GetExpressionVariableNames(), factVars, false);

                    string exprRes = messageExpr
                        .EvaluateExpression<string>(expressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), factVars);

                    // String.Replace changes every occurrence of the same placeholder at once, so
                    // repeated placeholders are only evaluated once.
                    msgContent = msgContent.Replace(m0.Value, exprRes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("\r\n Не удалось полностью сформировать сообщение " + msgExprToken + ". " + ex.Message);
                }
                finally
                {
                    // Moving on in finally means a failed placeholder cannot stop the scan.
                    m0 = m0.NextMatch();
                }
            }

            return msgContent;
        }

    }
}
