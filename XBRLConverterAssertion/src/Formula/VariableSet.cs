/*
 * Supports one formula or assertion variable set: the parameters, fact variables and general
 * variables bound to it through arcs (held in VariableSetArcs, each entry being a VariableSet
 * built from one arc). It builds a dependency graph between variable names by scanning filters and
 * select expressions, and it decides whether facts from a cartesian product agree on their
 * uncovered aspects: concept, unit, period, and explicit and typed dimensions. It then assembles
 * the variable lists handed to the XPath 2 expression engine, merging sequence-bound facts into
 * single array values. The static dts field is shared by every instance and is overwritten by each
 * constructor. variableNamesAsItem must line up index by index with every cartesian product array
 * passed in. AddVertices has to run before AddEdges, and dependencyGraph must be assigned before
 * any dependency lookup.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;
namespace XBRLConverter.Assertion.Formula
{
    public class VariableSet : FormulaResource
    {
        /// <summary>
        /// Static, so all VariableSet instances share one DTS. Each constructor overwrites it, so
        /// filter evaluation, dimension default lookups and expression evaluation in every instance
        /// use the DTS passed to the most recent constructor.
        /// </summary>
        internal static DTS dts;

        /// <summary>
        /// Each instance gets its own compiler from the DTS processor. DeclareParameters declares
        /// onto the compiler passed to it as an argument, not onto this field.
        /// </summary>
        internal XPathCompiler compiler;
        /// <summary>
        /// Vertices are variable names and edges run from a variable to the variables it
        /// references. GetVertexThisVariable reads this field on the set passed to it, so it must
        /// be assigned before GetDependecyVariables is called on that set.
        /// </summary>
        internal Graph dependencyGraph;

        /// <summary>
        /// Maps a prefix to a namespace URI and is used to turn prefixed variable names into
        /// QNames. The internal constructor replaces this dictionary with the caller's instance, so
        /// later changes on either side are seen by both.
        /// </summary>
        internal Dictionary<string, string> namespaces = new Dictionary<string, string>();
        /// <summary>
        /// Maps a variable name to all facts selected for it.
        /// GetVariables4VariableDependentFilterExpression turns each list into one sequence value.
        /// </summary>
        internal Dictionary<string, List<FactItem>> variableItems = new Dictionary<string, List<FactItem>>();
        internal Dictionary<int, string> variableItemsEvaluationOrders = new Dictionary<int, string>();
        /// <summary>
        /// Position i names the variable whose fact occupies slot i of a cartesian product array.
        /// FillVariableAsSequenceEntries and GetListExpresssionVarsFromCartesianProduct index this
        /// list with the array index, so it must be at least as long as every array passed to them.
        /// </summary>
        internal List<string> variableNamesAsItem = new List<string>();
        internal List<List<FactItem>> variableAsItem = new List<List<FactItem>>();
        /// <summary>
        /// Maps a sequence-bound variable name to its candidate sequences. Each inner list is
        /// identified by its first fact, which is the fact that stands for the whole sequence in a
        /// cartesian product.
        /// </summary>
        internal Dictionary<string, List<List<FactItem>>> variableSequences = new Dictionary<string, List<List<FactItem>>>();
        internal Dictionary<int, string> variableSequencesEvaluationOrders = new Dictionary<int, string>();
        /// <summary>
        /// Filled by FillVariableAsSequenceEntries with Dictionary.Add and never cleared in this
        /// class. A name already present makes Add throw ArgumentException, which
        /// ImplicitlyMatchItems turns into a false result.
        /// </summary>
        internal Dictionary<string, List<FactItem>> variableAsSequenceEntries = new Dictionary<string, List<FactItem>>();
        /// <summary>
        /// Links the first fact of a sequence to the full list of facts that
        /// GetVariableVals4Expression merged into one array value. Only the first mapping recorded
        /// for a given fact is kept.
        /// </summary>
        internal Dictionary<FactItem, List<FactItem>> factXdmArrayToOriginalSequenceFacts = new Dictionary<FactItem, List<FactItem>>();

        internal FactVariableCombinationData[] solitaryFactVariable;

        private string aspectModel;
        public string AspectModel
        {
            get => aspectModel;
            // Setting the model also refreshes IsAspectModelDimensional. The comparison is exact
            // and case-sensitive, so "Dimensional" or null yields false.
            set
            {
                aspectModel = value;
                IsAspectModelDimensional = aspectModel == "dimensional";
            }
        }

        /// <summary>
        /// Only the AspectModel setter or a subclass changes this flag.
        /// MatchUncoveredAspectInternal reads it from its assertionOrFormula argument, not from the
        /// instance it is called on.
        /// </summary>
        public bool IsAspectModelDimensional { get; protected set; }

        public bool ImplicitFiltering { get; set; }

        public Precondition? Precondition { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public string? Name { get; set; }

        /// <summary>
        /// Holds the id of the arc's target resource. BindParameters and GetVariableVals4Expression
        /// compare it with Parameter.Label to find which arcs point at parameters.
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// The resource the arc leads to. GetVariable and GetFactVariable compare its Label with
        /// the variables' labels, and AddEdges and GetVariableVals4Expression branch on its runtime
        /// type.
        /// </summary>
        public FormulaResource? Variable { get; set; }

        public ExtendedLink? ParentLink { get; set; }

        public List<FactVariable> FactVariables { get; set; } = new List<FactVariable>();

        public List<GeneralVariable> GeneralVariables { get; set; } = new List<GeneralVariable>();

        /// <summary>
        /// Each entry represents one variable-set arc, carrying the arc's Name (the variable name
        /// used in expressions) and, through Variable, the resource it binds.
        /// </summary>
        public List<VariableSet> VariableSetArcs { get; set; } = new List<VariableSet>();

        public List<Filter> GroupFilters { get; set; } = new List<Filter>();


        /// <summary>
        /// Builds an arc entry. It keeps the target id and the arc's optional name attribute, which
        /// stays null when the attribute is absent. The namespaces dictionary stays empty.
        /// </summary>
        public VariableSet(Arc arc, DTS dts) : base(arc)
        {
            VariableSet.dts = dts;
            compiler = dts.DtsProcessor.NewXPathCompiler();
            To = arc.ToId;
            var nameAttr = arc.ArcElement.Attribute("name");
            Name = nameAttr?.Value;
            ParentLink = arc.ExtendedLinkParent;
        }

        /// <summary>
        /// Builds the set itself from its resource. Name and To are not set by this constructor.
        /// </summary>
        internal VariableSet(Resource resource, Dictionary<string, string> namespaces, DTS dts) : base(resource)
        {
            VariableSet.dts = dts;
            compiler = dts.DtsProcessor.NewXPathCompiler();
            this.namespaces = namespaces;
            ParentLink = resource.ExtendedLinkParent;
        }

        /// <summary>
        /// Resolves each locator to the resources it points at. A locator with no file part is
        /// looked up in the parent link's own document. Otherwise the DTS linkbase documents are
        /// searched for a FileName that is equal to the file name or ends with a directory
        /// separator plus that name, so "f.xml" matches "dir/f.xml" but not "af.xml". Every
        /// extended link of the chosen document is then searched for resources with the locator's
        /// id, and all of them are appended in link order. A null locator list gives an empty
        /// result.
        /// </summary>
        protected List<Resource> GetResolvedResources(List<Locator> locators, ExtendedLink parent)
        {
            List<Resource> resolvedResources = new List<Resource>();

            if (locators != null)
            {
                foreach (var loc in locators)
                {
                    // A null href is treated as an empty string. Only the final path segment is
                    // kept, so "../calc/f.xml" becomes "f.xml".
                    string documentName = Path.GetFileName(loc.HrefDocumentUri ?? "");
                    LinkbaseDocument? linkbaseDocument = string.IsNullOrWhiteSpace(documentName) ?
                        (LinkbaseDocument)parent.ParentDocument :
                        parent.ParentDocument.Dts.LinkbaseDocuments.FirstOrDefault(doc => doc.FileName.Equals(documentName) || doc.FileName.EndsWith(Path.DirectorySeparatorChar + documentName));

                    string hrefResourceId = loc.HrefResourceId;

                    foreach (var link in linkbaseDocument.ExtendedLinks)
                    {
                        if (link.DictResourceId.TryGetValue(hrefResourceId, out List<Resource>? resources))
                        {
                            resolvedResources.AddRange(resources);
                        }
                    }
                }
            }
            return resolvedResources;
        }

        /// <summary>
        /// Filters run in list order, and each one receives the facts left by the previous one, so
        /// the result can only narrow. After each filter, its cover is recorded on the variable.
        /// AspectsCoveredInFilter is what the later uncovered-aspect matching reads. With no
        /// filters, the input list is returned unchanged.
        /// </summary>
        internal List<FactItem> FilteringFacts(VariableSet variableSet, FactVariable factVariable, List<FactItem> itemsToFilter)
        {
            foreach (var fltr in factVariable.Filters)
            {
                itemsToFilter = fltr.EvaluateFilter(variableSet, itemsToFilter, dts);
                factVariable.SetFilterCover(fltr);
            }
            return itemsToFilter;
        }

        /// <summary>
        /// Declares every prefix of this instance's namespaces on the given compiler, then declares
        /// one variable per arc of variableSetType that targets a Parameter. A prefixed name is
        /// resolved through this instance's namespaces, so a prefix missing from it throws
        /// KeyNotFoundException.
        /// </summary>
        internal void DeclareParameters(VariableSet variableSetType, XPathCompiler compiler)
        {
            foreach (var prefix in namespaces.Keys)
            {
                compiler.DeclareNamespace(prefix, namespaces[prefix]);
            }

            foreach (VariableSet variable in variableSetType.VariableSetArcs)
            {
                if (variable.Variable is Parameter parameter)
                {
                    string prefix = variable.Name.GetPrefix();
                    if (prefix.Length > 0)
                    {
                        compiler.DeclareVariable(new QName(namespaces[prefix], variable.Name));
                    }
                    else
                    {
                        compiler.DeclareVariable(new QName(variable.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Finds the arc whose Name equals the requested name, then resolves its target by label,
        /// looking at fact variables before general variables, so a fact variable wins when both
        /// labels match. If no label matches, the search moves on to later arcs with the same name.
        /// It returns null when nothing matches. The name comparison is case-sensitive.
        /// </summary>
        internal Variable GetVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (var varSet in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(varSet.Name))
                {
                    foreach (var fctVar in assertionOrFormula.FactVariables)
                    {
                        if (fctVar.Label.Equals(varSet.Variable?.Label))
                        {
                            return fctVar;
                        }
                    }
                    foreach (var genVariable in assertionOrFormula.GeneralVariables)
                    {
                        if (genVariable.Label.Equals(varSet.Variable.Label))
                        {
                            return genVariable;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetVariable, restricted to fact variables. An arc that targets a general
        /// variable yields null.
        /// </summary>
        internal FactVariable GetFactVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (var varSet in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(varSet.Name))
                {
                    foreach (var fctVar in assertionOrFormula.FactVariables)
                    {
                        if (fctVar.Label.Equals(varSet.Variable.Label))
                        {
                            return fctVar;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Binds the value of each parameter targeted by an arc onto the selector under the arc's
        /// name. Values that parse as double are bound as numbers, so "100" becomes the double 100;
        /// anything else is bound as a string. Parsing uses the invariant culture.
        /// </summary>
        internal void BindParameters(XPathSelector selector, VariableSet variableSet)
        {
            // The parameter values come from this instance, while the arcs and namespaces come
            // from the variableSet argument. Every arc is checked against every parameter, and a
            // value is bound once for each arc whose To equals the parameter's Label.
            if (Parameters.Count > 0)
            {
                double doubleValue;
                foreach (var varSetArc in variableSet.VariableSetArcs)
                {
                    foreach (var param in Parameters)
                    {
                        if (varSetArc.To.Equals(param.Label))
                        {
                            // A non-empty prefix must exist in variableSet.namespaces, otherwise
                            // the dictionary lookup throws KeyNotFoundException. The QName is
                            // built from the URI plus the full prefixed name.
                            string prefix = varSetArc.Name.GetPrefix();
                            if (prefix.Length > 0)
                            {
                                // NumberStyles.Float with AllowThousands accepts "1,000" as 1000
                                // and "1e3" as 1000. A value such as "abc" fails the parse and is
                                // bound as a string.
                                if (double.TryParse(param.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
                                {
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], varSetArc.Name), new XdmAtomicValue(doubleValue));
                                }
                                else
                                {
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], varSetArc.Name), new XdmAtomicValue(param.Value));
                                }
                            }
                            else
                            {
                                if (double.TryParse(param.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
                                {
                                    selector.SetVariable(new QName(varSetArc.Name), new XdmAtomicValue(doubleValue));
                                }
                                else
                                {
                                    selector.SetVariable(new QName(varSetArc.Name), new XdmAtomicValue(param.Value));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the typed dimension members of two facts' contexts agree. A dimension is
        /// compared only if, for both variables, it is absent from AspectIncludeDimension and
        /// AspectExcludeDimension is either empty or contains it. Example: fact A has d1=5, fact B
        /// has d1=5 and d2=x, and neither variable lists dimensions or covers "dimensions". B
        /// becomes the first list, d1 matches, and d2 has no partner, so the result is false. If d2
        /// were in factVariable1.AspectIncludeDimension, it would be skipped and the result would
        /// be true.
        /// </summary>
        private bool CompareTypedDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2)
        {
            Context ctx1 = itemToCompare1.ContextRef;
            Context ctx2 = itemToCompare2.ContextRef;

            List<XElement> typedMembers1 = ctx1.TypedMembers;
            List<XElement> typedMembers2 = ctx2.TypedMembers;

            // When neither context has typed members, there is nothing to compare.
            if (typedMembers1.Count == 0 && typedMembers2.Count == 0)
            {
                //! If no typed dimensions are used in the fact set, then return True.
                return true;
            }

            // Swaps so the first list is the longer one. On a tie the original order is kept.
            if (typedMembers1.Count < typedMembers2.Count)
            {
                typedMembers1 = itemToCompare2.ContextRef.TypedMembers;
                typedMembers2 = itemToCompare1.ContextRef.TypedMembers;
            }

            List<string> readOnlyDims = new List<string>();
            foreach (var dim in typedMembers2)
            {
                // The explicit string conversion yields null for a missing dimension attribute,
                // and ?? turns it into an empty string. Two members that both lack the attribute
                // therefore count as the same dimension.
                string dimAttr = (string)dim.Attribute("dimension") ?? string.Empty;
                readOnlyDims.Add(dimAttr);
            }

            foreach (var dim in typedMembers1)
            {
                string dimAttr = (string)dim.Attribute("dimension") ?? string.Empty;
                // This gate passes when the variable has any include or exclude list, or does not
                // cover "dimensions" in its filters. When the gate fails for either variable, the
                // dimension is treated as handled and only removed from readOnlyDims below.
                if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() ||
                    !factVariable1.AspectsCoveredInFilter.Contains("dimensions"))
                {
                    if (!factVariable1.AspectIncludeDimension.Contains(dimAttr))
                    {
                        if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimAttr))
                        {
                            if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() ||
                                !factVariable2.AspectsCoveredInFilter.Contains("dimensions"))
                            {
                                if (!factVariable2.AspectIncludeDimension.Contains(dimAttr))
                                {
                                    if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimAttr))
                                    {

                                        //! If the DimensionName is a included or excluded dimension then go to the next dimension because no further evaluation is neccessary.
                                        bool dimHasBeenFound = false;
                                        // A matching dimension with different XML content fails
                                        // the comparison. XNode.DeepEquals compares element names,
                                        // attributes and child content. The matched name is
                                        // removed from readOnlyDims so the final check skips it.
                                        foreach (var dim2 in typedMembers2)
                                        {
                                            string dimAttr2 = (string)dim2.Attribute("dimension") ?? string.Empty;
                                            if (dimAttr.Equals(dimAttr2))
                                            {
                                                dimHasBeenFound = true;
                                                readOnlyDims.Remove(dimAttr2);
                                                if (!factVariable1.AspectIncludeDimension.Contains(dimAttr2))
                                                {
                                                    if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimAttr2))
                                                    {
                                                        if (!factVariable2.AspectIncludeDimension.Contains(dimAttr2))
                                                        {
                                                            if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimAttr2))
                                                            {
                                                                if (!XNode.DeepEquals(dim, dim2))
                                                                {
                                                                    return false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // A found dimension continues, because its name was
                                        // already removed. A checked dimension present only on the
                                        // longer fact makes the contexts differ.
                                        if (dimHasBeenFound)
                                        {
                                            continue;
                                        }
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                readOnlyDims.Remove(dimAttr);
            }
            //! Examine the remaining TypedMembersOfItemToCompare2 which have not been compared 
            if (readOnlyDims.Any())
            {
                foreach (var dim in readOnlyDims)
                {
                    if (!factVariable1.AspectIncludeDimension.Contains(dim))
                    {
                        if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dim))
                        {
                            if (!factVariable2.AspectIncludeDimension.Contains(dim))
                            {
                                if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dim))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that explicit dimension members agree, using the same compare condition as the
        /// typed check but without the "dimensions" coverage gate. Unlike the typed check, a
        /// dimension present on only one fact is compared with the dimension's default member
        /// instead of failing outright.
        /// </summary>
        private bool CompareExplicitDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2)
        {
            List<XElement> explicitMembers1 = itemToCompare1.ContextRef.ExplicitMembers;
            List<XElement> explicitMembers2 = itemToCompare2.ContextRef.ExplicitMembers;

            if (explicitMembers1.Count == 0 && explicitMembers2.Count == 0)
            {
                //! If no explicit dimensions are used in the fact set, then return True.
                return true;
            }

            // Swaps so the first list is the longer one, leaving the original order on a tie.
            // Later default lookups still use itemToCompare1's concept even after a swap.
            if (explicitMembers1.Count < explicitMembers2.Count)
            {
                explicitMembers1 = itemToCompare2.ContextRef.ExplicitMembers;
                explicitMembers2 = itemToCompare1.ContextRef.ExplicitMembers;
            }

            int numberOfDims = explicitMembers1.Count;

            //! Create a copy of MembersOfOtherFacts.
            List<string> readOnlyDims = new List<string>();
            foreach (var dim in explicitMembers2)
            {
                string dimAttr = (string)dim.Attribute("dimension") ?? string.Empty;
                readOnlyDims.Add(dimAttr);
            }

            foreach (var dim in explicitMembers1)
            {
                string dimAttr = (string)dim.Attribute("dimension") ?? string.Empty;
                bool dimHasBeenFound = false;
                // For each dimension shared by both facts, the member elements are compared with
                // XNode.DeepEquals whenever the dimension passes the compare condition. Shared
                // names are removed from readOnlyDims whether or not they were compared.
                foreach (var dim2 in explicitMembers2)
                {
                    string dimAttr2 = (string)dim2.Attribute("dimension") ?? string.Empty;
                    if (dimAttr.Equals(dimAttr2))
                    {
                        dimHasBeenFound = true;
                        if (!factVariable1.AspectIncludeDimension.Contains(dimAttr))
                        {
                            if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimAttr))
                            {
                                if (!factVariable2.AspectIncludeDimension.Contains(dimAttr))
                                {
                                    if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimAttr))
                                    {
                                        if (!XNode.DeepEquals(dim, dim2))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        numberOfDims -= 1;
                        readOnlyDims.Remove(dimAttr);
                    }
                }

                // A dimension only on the longer fact passes if its member text equals the value
                // returned by GetDimensionValueDefault for itemToCompare1's concept. For example,
                // a member naming the axis default matches a fact that omits that axis. Dimensions
                // excluded from comparison are skipped.
                if (!dimHasBeenFound)
                {
                    //! If the DimensionName was a included or excluded dimension then go to the next dimension because no further evaluation is neccessary.
                    if (!factVariable1.AspectIncludeDimension.Contains(dimAttr))
                    {
                        if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimAttr))
                        {
                            if (!factVariable2.AspectIncludeDimension.Contains(dimAttr))
                            {
                                if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimAttr))
                                {
                                    //! Compare the ExplicitDimension with the default and names are other as default then return false.
                                    if (dim.Value != dts.GetDimensionValueDefault(itemToCompare1.Concept, dimAttr))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    numberOfDims -= 1;
                    readOnlyDims.Remove(dimAttr);
                }
            }

            // For dimensions only on the shorter fact, the member text is checked against the
            // concept-independent default overload. These names are not removed from readOnlyDims
            // in this block, so the loop after it examines them as well.
            if (readOnlyDims.Count > 0)
            {
                //! If FctItem2 has more DIMENSIONs than FctItem1, 
                //! then evaluate the QNames of the DIMENSIONs inside of FctItem2 with the default Value QNames of the DIMENSIONs  
                //! e.g. 'PropertyPlantAndEquipmentByByTypeAxis/UseDefaultMember?' of Concept1 = Default QName.
                foreach (var dim2 in explicitMembers2)
                {
                    string dimAttr2 = (string)dim2.Attribute("dimension") ?? string.Empty;
                    foreach (var dim in readOnlyDims)
                    {
                        if (dim.Equals(dimAttr2))
                        {
                            if (!factVariable1.AspectIncludeDimension.Contains(dimAttr2))
                            {
                                if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimAttr2))
                                {
                                    if (!factVariable2.AspectIncludeDimension.Contains(dimAttr2))
                                    {
                                        if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimAttr2))
                                        {
                                            if (dim2.Value != dts.GetDimensionValueDefault(dimAttr2))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                            numberOfDims -= 1;
                        }
                    }
                }
            }
            //! Examine the remaining ExplicitMembersOfItemToCompare2 which have not been compared
            foreach (var dim in readOnlyDims)
            {
                if (!factVariable1.AspectIncludeDimension.Contains(dim))
                {
                    if (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dim))
                    {
                        if (!factVariable2.AspectIncludeDimension.Contains(dim))
                        {
                            if (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dim))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps FillVariableAsSequenceEntries. Any exception, such as a duplicate key when
        /// variableAsSequenceEntries already holds a name, is written to the console and reported
        /// as no match.
        /// </summary>
        internal bool ImplicitlyMatchItems(FactItem?[] cartesianProductItem)
        {
            try
            {
                return FillVariableAsSequenceEntries(cartesianProductItem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// For each non-null slot whose variable is sequence-bound, records the sequence that
        /// starts with that fact. A fallback fact is recorded as a one-element list. The result is
        /// true only if every sequence variable ends up with an entry. Example: "a" has sequences
        /// [f1,f2] and [f3], names are ["a","b"], and the product is [f3,g]. Then a maps to [f3],
        /// both counts are 1, and the result is true. A product [f4,g] where no sequence starts
        /// with f4 gives false.
        /// </summary>
        internal bool FillVariableAsSequenceEntries(FactItem?[] cartesianProductItem)
        {
            if (variableSequences.Count > 0 && variableNamesAsItem.Count > 0)
            {
                for (int i = 0; i < cartesianProductItem.Length; i++)
                {
                    FactItem? firstFactFromSeq = cartesianProductItem[i];
                    if (firstFactFromSeq != null)
                    {
                        string key = variableNamesAsItem[i];
                        if (variableSequences.ContainsKey(key))
                        {
                            if (firstFactFromSeq.IsFallback)
                            {
                                variableAsSequenceEntries.Add(key, new List<FactItem>() { firstFactFromSeq });
                            }
                            else
                            {
                                // Picks the first non-empty sequence whose head is the product
                                // fact, compared with the == operator. Empty sequences never
                                // match.
                                List<FactItem>? seq = variableSequences[key].FirstOrDefault(seq => seq.Count > 0 && seq[0] == firstFactFromSeq);
                                if (seq != null)
                                {
                                    variableAsSequenceEntries.Add(key, seq);
                                }
                            }
                        }
                    }
                }
            }
            // With no sequence variables, both counts are zero and this check passes.
            if (variableSequences.Count != variableAsSequenceEntries.Count)
            {
                return false;
            }
            return (cartesianProductItem.Length == 0) ? variableSequences != null : true;
        }

        internal bool MatchUncoveredAspect(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            return MatchUncoveredAspect2(item1, item2, assertionOrFormula, factVariable1, factVariable2);
        }

        /// <summary>
        /// A fallback item on either side matches without comparing any aspect.
        /// </summary>
        internal bool MatchUncoveredAspect2(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            if (item1.IsFallback || item2.IsFallback)
            {
                return true;
            }
            return MatchUncoveredAspectInternal(item1, item2, assertionOrFormula, factVariable1, factVariable2);
        }

        /// <summary>
        /// Aspects are checked in this order: concept, unit, period, then dimensions, and the first
        /// mismatch ends the check. If either variable covers "all", the first three are skipped,
        /// but dimensions are still compared whenever the assertionOrFormula uses the dimensional
        /// aspect model.
        /// </summary>
        internal bool MatchUncoveredAspectInternal(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool aspectAllCovered1 = factVariable1.AspectsCoveredInFilter.Contains("all");
            bool aspectAllCovered2 = factVariable2.AspectsCoveredInFilter.Contains("all");
            if (!aspectAllCovered1 && !aspectAllCovered2)
            {
                if (!MatchConcept(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
                if (!MatchUnit(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
                if (!MatchPeriod(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
            }
            if (assertionOrFormula.IsAspectModelDimensional)
            {
                if (!MatchDimension(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Passes when either variable covers the period. Otherwise the period elements must be
        /// deep-equal XML, so an instant never matches a duration, and any textual difference in
        /// dates also counts as a mismatch.
        /// </summary>
        private bool MatchPeriod(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool coveredPeriod1 = IsAspectCovered(factVariable1, "period");
            bool coveredPeriod2 = IsAspectCovered(factVariable2, "period");

            return coveredPeriod1 || coveredPeriod2 || XNode.DeepEquals(itemToCompare1.ContextRef.PeriodElement, itemToCompare2.ContextRef.PeriodElement);
        }

        /// <summary>
        /// Concepts are compared by their Id. Coverage by either variable skips the comparison.
        /// </summary>
        private bool MatchConcept(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool coveredUnit1 = IsAspectCovered(factVariable1, "concept");
            bool coveredUnit2 = IsAspectCovered(factVariable2, "concept");
            if (!coveredUnit1 && !coveredUnit2 && !itemToCompare1.Concept.Id.Equals(itemToCompare2.Concept.Id))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With the unit uncovered on both sides, two numeric concepts must have equal units, a
        /// numeric concept never matches a non-numeric one, and two non-numeric concepts always
        /// match.
        /// </summary>
        private bool MatchUnit(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool coveredUnit1 = IsAspectCovered(factVariable1, "unit");
            bool coveredUnit2 = IsAspectCovered(factVariable2, "unit");
            if (!coveredUnit1 && !coveredUnit2)
            {
                bool isNumeric1 = itemToCompare1.Concept.IsNumeric;
                bool isNumeric2 = itemToCompare2.Concept.IsNumeric;
                if (isNumeric1 && isNumeric2)
                {
                    if (!itemToCompare1.UnitEquals(itemToCompare2))
                    {
                        return false;
                    }
                }
                else if ((isNumeric1 && !isNumeric2) || (!isNumeric1 && isNumeric2))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Explicit dimensions are checked before typed ones, and both must agree.
        /// </summary>
        private bool MatchDimension(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            if (!CompareExplicitDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2))
            {
                return false;
            }

            if (!CompareTypedDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only the direct dependencies: the destination names of the out-edges of the
        /// vertex named thisVariableName in variableSet's graph. GetVariableVals4Expression
        /// recurses on these names to reach deeper ones. The result is an empty list when no vertex
        /// has that name.
        /// </summary>
        public List<string> GetDependecyVariables(VariableSet variableSet, string thisVariableName)
        {
            Vertex? vertex = GetVertexThisVariable(variableSet, thisVariableName);
            List<string> depVariables = new List<string>();
            if (vertex != null)
            {
                foreach (Edge outEdge in vertex.outEdges)
                {
                    depVariables.Add(outEdge.destination.name);
                }
            }
            return depVariables;
        }

        public Vertex? GetVertexThisVariable(VariableSet variableSet, string thisVariableName)
        {
            // Takes the first vertex whose name matches exactly, with case-sensitive comparison.
            var result = variableSet.dependencyGraph.Vertexes.FirstOrDefault(v => v.name.Equals(thisVariableName));
            return result;
        }

        private bool IsAspectCovered(FactVariable factVariable, string aspect) => factVariable.AspectsCoveredInFilter.Contains(aspect);

        /// <summary>
        /// Materialises each member enumerable into its own list, so any deferred query behind it
        /// is evaluated here, once per member.
        /// </summary>
        protected static List<List<FactItem>> ConvertToList(List<IEnumerable<FactItem>> cartesianProductMembersAllClone)
        {
            List<List<FactItem>> ToList = new();
            foreach (var member in cartesianProductMembersAllClone)
                ToList.Add(member.ToList());

            return ToList;
        }

        /// <summary>
        /// Adds one vertex per arc name, with no duplicate check. This must run before AddEdges,
        /// because edges are only added toward names already in g.Vertexes.
        /// </summary>
        protected void AddVertices(Graph g)
        {
            foreach (var varSetArc in VariableSetArcs)
            {
                var newVertex = new Vertex(varSetArc.Name);
                g.Vertexes.Add(newVertex);
            }
        }

        /// <summary>
        /// A Boolean filter delegates to its sub-filters. This happens inside the vertex loop, so
        /// the sub-filters are revisited once per vertex and AddEdge can receive the same pair more
        /// than once.
        /// </summary>
        private void AddFilterDependencies(string variableName, Graph g, Filter filter)
        {
            foreach (var v in g.Vertexes)
            {
                if (filter is BooleanFilter boolFilter)
                {
                    foreach (var subFilter in boolFilter.SubFilters)
                    {
                        AddFilterDependencies(variableName, g, subFilter);
                    }
                    continue;
                }
                else if (filter is VariableDependentFilter varFilter)
                {
                    // A variable-dependent filter creates an edge only when its Variable equals
                    // the vertex name exactly.
                    if (varFilter.Variable.Equals(v.name))
                    {
                        g.AddEdge(variableName, v.name);
                    }
                }
                else
                {
                        // Any other filter creates an edge when its resource text contains "$"
                        // immediately followed by the vertex name and at least one non-word
                        // character, ignoring case. For name "a", the text "$a = 1" matches, "$ab"
                        // does not, and a trailing "$a" at the very end of the text also does not.
                        string pattern = @"(?<=\$)" + v.name + @"(\W+)";
                        if (Regex.IsMatch(filter.ResourceXElement, pattern, RegexOptions.IgnoreCase))
                        {
                            g.AddEdge(variableName, v.name);
                        }
                }
            }
        }

        /// <summary>
        /// Edges run from each variable to the variables it refers to. For fact variables the
        /// references are found in their filters. For general variables they are found in the
        /// Select text.
        /// </summary>
        protected void AddEdges(Graph g)
        {
            foreach (var varSetArc in VariableSetArcs)
            {
                if (varSetArc.Variable is FactVariable fctVariable)
                {
                    foreach (var f in fctVariable.Filters)
                    {
                        AddFilterDependencies(varSetArc.Name, g, f);
                    }
                }
                if (varSetArc.Variable is GeneralVariable genVariable)
                {
                    foreach (var v in g.Vertexes)
                    {
                        // Here the name must be followed by a non-word character or by the end of
                        // the text, so a trailing "$a" matches, while "$a1" and "$ab" do not.
                        string pattern = @"(?<=\$)" + v.name + @"(?![\d\w])";
                        if (Regex.IsMatch(genVariable.Select, pattern, RegexOptions.IgnoreCase))
                        {
                            g.AddEdge(varSetArc.Name, v.name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each non-null slot is wrapped under the name at the same index of variableNamesAsItem.
        /// Null slots are skipped, so the result can be shorter than the array. The flag selects
        /// the numeric wrapper.
        /// </summary>
        public List<IExpressionVariable> GetListExpresssionVarsFromCartesianProduct(FactItem?[] factArray, bool getNumericIfAvailable = false)
        {
            List<IExpressionVariable> eval_exp_vars = new List<IExpressionVariable>();
            for (int i = 0; i < factArray.Length; i++)
            {
                if (factArray[i] != null)
                {
                    string fctItmName = variableNamesAsItem[i];
                    if (getNumericIfAvailable)
                    {
                        eval_exp_vars.Add(new XPath2ExpressionVariableNumeric(fctItmName, factArray[i], false, false));
                    }
                    else
                    {
                        eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(fctItmName, factArray[i], false));
                    }
                }
            }
            return eval_exp_vars;
        }

        /// <summary>
        /// Collects the values of the requested variables (parameters, general variables, fact variables and sequences) for evaluating an expression.
        /// </summary>
        /// <param name="variableNames"></param>
        /// <param name="factVars"></param>
        /// <returns></returns>
        /// <exception cref="FactVariableValueNotFound"></exception>

        public List<IExpressionVariable> GetVariableVals4Expression(List<string> variableNames, List<IExpressionVariable> factVars, bool getNumericIfAvailable = false)
        {
            // The expression factory is a shared singleton, so assigning Namespaces here affects
            // every later use of it until another set assigns its own.
            IExpressionContextFactory xpath2expressionContextFactory = XPath2ExpressionContextFactory.Instance;
            IExpressionFactory xpath2expressionFactory = XPath2ExpressionFactory.Instance;
            xpath2expressionFactory.Namespaces = namespaces;
            // This is the caller's list itself, not a copy, so every variable added below also
            // appears in factVars.
            List<IExpressionVariable> eval_exp_vars = factVars;

            // Every parameter bound to an arc is added as a string atomic value. Unlike
            // BindParameters, the value is not parsed as a double. This happens on every call,
            // including recursive ones, and regardless of variableNames, so the same name can
            // appear more than once.
            foreach (var variable in VariableSetArcs)
            {
                foreach (Parameter param in Parameters)
                {
                    if (variable.To.Equals(param.Label))
                    {
                        eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(variable.Name, new FactItem(new XdmAtomicValue(param.Value)), false));
                    }
                }
            }

            foreach (VariableSet varSet in VariableSetArcs)
            {
                // Only arcs named in variableNames are evaluated.
                if (variableNames.Contains(varSet.Name))
                {
                    if (varSet.Variable is GeneralVariable genVariable)
                    {
                        string prefix = varSet.Name.GetPrefix();
                        // When the general variable depends on others, those are collected first
                        // by a recursive call. The Select expression is then evaluated against the
                        // instance document root with every variable gathered so far.
                        var depVariables = GetDependecyVariables(this, varSet.Name);
                        if (depVariables.Count > 0)
                        {
                            eval_exp_vars = GetVariableVals4Expression(depVariables, eval_exp_vars);
                            XdmValue xpath2Valueexpression =
                                xpath2expressionFactory.GetExpression(genVariable.Select).EvaluateExpression(
                                    xpath2expressionContextFactory.GetExpressionContext(
                                        dts.InstanceXbrlDoc.ThisXDocument.Root), eval_exp_vars);

                            // The evaluated value is wrapped as a FactItem and bound as a sequence
                            // when the general variable asks for BindAsSequence.
                            eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(varSet.Name, new FactItem(xpath2Valueexpression), genVariable.BindAsSequence));
                        }
                        else
                        {
                            // Without dependencies, the Select expression is evaluated directly
                            // with the variables collected so far.
                            var factItem = new FactItem(xpath2expressionFactory.GetExpression(genVariable.Select).EvaluateExpression(
                                                  xpath2expressionContextFactory.GetExpressionContext(
                                                      dts.InstanceXbrlDoc.ThisXDocument.Root), eval_exp_vars));
                            eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(varSet.Name, factItem, genVariable.BindAsSequence));
                        }
                    }
                    else if (varSet.Variable is FactVariable)
                    {
                        // A fact variable's value must already be present in factVars under its
                        // name. Otherwise FactVariableValueNotFound is thrown, carrying the
                        // variable name.
                        XPath2ExpressionVariable<FactItem> factItem = factVars.FirstOrDefault(p => p.Name == varSet.Name) as XPath2ExpressionVariable<FactItem>;
                        if (factItem == null)
                        {
                            throw new FactVariableValueNotFound("Значение факт переменной не передано " + varSet.Name, varSet.Name);
                        }
                        if (!eval_exp_vars.Exists(p => p.Name == varSet.Name))
                        {
                            eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(varSet.Name, factItem.Value, false));
                        }
                    }
                }
            }
            // For each requested sequence variable, the entry currently bound to that name holds
            // the sequence's first fact, which is used to find the full sequence. For a
            // non-fallback fact element, all facts of that sequence are merged into one XdmValue,
            // converted to decimals when getNumericIfAvailable is set. Every entry with that name
            // is then replaced by a single sequence-bound entry. Fallback entries are left as they
            // are.
            foreach (string sequenceName in variableSequences.Keys)
            {
                if (variableNames.Contains(sequenceName))
                {
                    XPath2ExpressionVariable<FactItem> firstFactFromSeq = eval_exp_vars.FirstOrDefault(t => t.Name == sequenceName) as XPath2ExpressionVariable<FactItem>;
                    List<FactItem>? factFList = variableSequences[sequenceName].FirstOrDefault(seq => (seq.Count > 0 && seq[0] == firstFactFromSeq.Value));
                    System.Collections.ArrayList xdmConvertArr = new();
                    if (firstFactFromSeq.Value.IsFallback == false && firstFactFromSeq.Value.IsFactElement)
                    {
                        if (getNumericIfAvailable)
                        {
                            foreach (FactItem fctItem in factFList)
                            {
                                xdmConvertArr.Add(fctItem.GetXdmValue().TryConvertToDecimal(true, true));
                            }
                        }
                        else
                        {
                            foreach (FactItem fctItem in factFList)
                            {
                                xdmConvertArr.Add(fctItem.GetXdmValue());
                            }
                        }
                        XdmValue xdmArray = new XdmValue(xdmConvertArr.Cast<XdmItem>().GetEnumerator());

                        //! remove all fact variable which has the same sequence name
                        List<IExpressionVariable> paramItem = eval_exp_vars.FindAll(t => t.Name == sequenceName);
                        foreach (var item in paramItem)
                        {
                            eval_exp_vars.Remove(item);
                        }
                        //! define new an add fact variable
                        FactItem factItem = new FactItem(xdmArray);
                        eval_exp_vars.Add(new XPath2ExpressionVariable<FactItem>(sequenceName, factItem, true));

                        //! define a dictionary to determine those facts which are the original facts of the sequence fact which has been converted to an xdm-array
                        if (!factXdmArrayToOriginalSequenceFacts.ContainsKey(firstFactFromSeq.Value))
                        {
                            factXdmArrayToOriginalSequenceFacts.Add(firstFactFromSeq.Value, factFList);
                        }
                    }
                }
            }
            return eval_exp_vars;
        }

        /// <summary>
        /// Builds one sequence-bound variable per item variable, holding all of its facts, and one
        /// per sequence variable, holding every fact of every sequence concatenated in order.
        /// Example: sequences for "s" of [f1,f2] and [f3] become one value of three items: f1, f2,
        /// f3.
        /// </summary>
        internal List<IExpressionVariable> GetVariables4VariableDependentFilterExpression()
        {
            List<IExpressionVariable> expVariables = new List<IExpressionVariable>();
            foreach (KeyValuePair<string, List<FactItem>> vars in variableItems)
            {
                string key = vars.Key;

                var xdmConvertArr = new System.Collections.ArrayList();
                foreach (FactItem fctItem in vars.Value)
                {
                    xdmConvertArr.Add(fctItem.GetXdmValue());
                }
                // XdmValue is built from an enumerator over the collected items. Each collected
                // value is cast to XdmItem, so anything that is not an XdmItem throws when it is
                // enumerated.
                XdmValue xdmArray = new XdmValue(xdmConvertArr.Cast<XdmItem>().GetEnumerator());
                expVariables.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(key, new XPath2XdmValueAdapter(xdmArray), true));
            }

            foreach (KeyValuePair<string, List<List<FactItem>>> vars in variableSequences)
            {
                string key = vars.Key;
                string prefix = key.GetPrefix();

                var xdmConvertArr = new System.Collections.ArrayList();
                foreach (List<FactItem> fctItems in vars.Value)
                {
                    foreach (FactItem fctItem in fctItems)
                    {
                        xdmConvertArr.Add(fctItem.GetXdmValue());
                    }
                }
                XdmValue xdmArray = new XdmValue(xdmConvertArr.Cast<XdmItem>().GetEnumerator());
                expVariables.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(key, new XPath2XdmValueAdapter(xdmArray), true));
            }
            return expVariables;
        }
    }
}
