/*
 * Filters facts by whether their context holds a typed member of one dimension, optionally
 * requiring a boolean test on that member element. The constructor reads the dimension name and a
 * normalised test from the filter resource. When the test depends on fact variables,
 * EvaluateFilter passes every fact and CheckMatch decides per fact with the dependent values
 * bound. Otherwise EvaluateFilter decides alone and CheckMatch accepts everything. Complement
 * inverts the result on both paths.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;


namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// 5.2.7.2 Instance Aspect, Typed Dimension Filter
    /// </summary>
    public class TypedDimensionFilter : DimensionsCoverFilter
    {
        /// <summary>
        /// Имя измерения
        /// </summary>
        public string Dimension { get; set; }
        /// <summary>
        /// Логическое условие типизированного измерения
        /// </summary>
        public string Test { get; set; }
        /// <summary>
        /// Used only to decide whether the test depends on fact variables; the filtering methods
        /// use the variable set passed to them.
        /// </summary>
        private readonly VariableSet variableSet;
        private bool dependOnFactVariableValueIsSet;
        private bool dependOnFactVariableValue;
        /// <summary>
        /// Зависит ли значение фильтра от значений переменных фактов и/или фильтров с таким свойством
        /// </summary>
        public override bool DependOnFactVariableValue
        {
            get
            {
                // Computed once and remembered through the flag; an empty test always counts as
                // independent.
                if (!dependOnFactVariableValueIsSet)
                {
                    if (!string.IsNullOrEmpty(Test))
                    {
                        this.dependOnFactVariableValue = CheckIfFilterVariableDependent(variableSet, Test);
                    }
                    dependOnFactVariableValueIsSet = true;
                }
                return dependOnFactVariableValue;
            }

        }

        public TypedDimensionFilter(Resource resource, DTS dts, VariableSet variableSet) : base(resource, dts)
        {
            this.variableSet = variableSet;
            // The dimension is the text of the first descendant named qname whose parent is named
            // dimension, compared by local name only; without such an element, Dimension stays
            // null.
            XElement dimensionElement = resource.ResourceXElement.Descendants()
                                                      .Where(d => d.Parent.Name.LocalName.Equals("dimension")
                                                              &&
                                                                  d.Name.LocalName.Equals("qname"))
                                                      .FirstOrDefault();
            if (dimensionElement != null)
            {
                Dimension = dimensionElement.Value;
            }

            XAttribute test = resource.ResourceXElement.Attribute("test");
            if (test != null)
            {
                // The test is trimmed, whitespace runs collapse to one space and HTML entities are
                // decoded, so a test spread over several lines becomes one line and &lt; becomes
                // <.
                Test = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(test.Value.Trim(), @"\s+", " "));
            }
        }

        private List<string> aspectIncludeDimension;

        public override List<string> AspectIncludeDimension
        {
            get
            {
                if (Cover)
                {
                    // When covering, a one-item list holding the dimension name is built once and
                    // reused.
                    return aspectIncludeDimension ?? (aspectIncludeDimension = new List<string> { Dimension });
                }
                return null;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // A variable-dependent test passes every fact here unchanged; CheckMatch applies it
            // later with the dependent values.
            if (DependOnFactVariableValue)
            {
                return itemsToFilter;
            }

            this.Dts = dts;
            List<FactItem> results = new List<FactItem>();

            bool testResult = false;
            bool testIsEmpty = string.IsNullOrWhiteSpace(this.Test);

            bool added;
            {

                string qnamePrefix = MyExtensions.GetPrefix(this.Dimension);
                string qnameLocalPart = MyExtensions.GetLocalName(this.Dimension);
                // The filter's dimension defaults to the target namespace of the linkbase document
                // holding the variable set. A prefix is looked up in that document first, then in
                // the DTS. An unresolved prefix gives a null namespace, which XmlQualifiedName
                // stores as empty.
                string qnameNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                if (qnamePrefix != null && !qnamePrefix.Equals(string.Empty))
                {
                    qnameNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(qnamePrefix);
                    if (string.IsNullOrEmpty(qnameNamespace))
                    {
                        qnameNamespace = dts.NamsepaceManager.LookupNamespace(qnamePrefix);
                    }
                }
                XmlQualifiedName dimensionQName = new XmlQualifiedName(qnameLocalPart, qnameNamespace);

                foreach (FactItem itemToFilter in itemsToFilter)
                {
                    Context itemContext = itemToFilter.ContextRef;
                    _ = itemContext.TypedMembers;
                    // A context with no typed members cannot match, so its fact is kept only under
                    // Complement.
                    if (itemContext.TypedMembers.Count == 0)
                    {
                        if (this.Complement)
                        {
                            results.Add(itemToFilter);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        added = false;
                        foreach (XElement typedMember in itemContext.TypedMembers)
                        {
                            string dimension = (string)typedMember.Attribute("dimension") ?? string.Empty;
                            qnamePrefix = MyExtensions.GetPrefix(dimension);
                            string typedDimensionLocalPart = MyExtensions.GetLocalName(dimension);
                            // A member's dimension prefix is resolved against the fact's own
                            // instance, with no DTS fallback.
                            qnameNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                            if (qnamePrefix != null && !qnamePrefix.Equals(string.Empty))
                            {
                                qnameNamespace = itemToFilter.ParentInstance.NamespaceManager.LookupNamespace(qnamePrefix);
                            }
                            XmlQualifiedName typedDimensionQName = new XmlQualifiedName(typedDimensionLocalPart, qnameNamespace);

                            if (!testIsEmpty)
                            {
                                // The test runs with the typed member element as context before
                                // the names are compared, so it also runs for members of other
                                // dimensions.
                                testResult = this.EvaluateExpression<bool>(this.Test, variableSet, typedMember);
                            }

                            // A member matches when its name equals the filter's and the test is
                            // empty or true, and the first match ends the scan. For example,
                            // members d:A and d:B against filter dimension d:B with a true test
                            // give added = true.
                            if (typedDimensionQName.Equals(dimensionQName) && ((testIsEmpty) || (testResult)))
                            {
                                added = true;
                                break;
                            }
                        }

                        // The fact is kept when the match and Complement differ: matched without
                        // Complement, or unmatched with it.
                        if (this.Complement && !added)
                        {
                            results.Add(itemToFilter);
                        }
                        else if (!this.Complement && added)
                        {
                            results.Add(itemToFilter);
                        }
                    }
                }

                return results;
            }
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // Variable-independent filters were already applied in EvaluateFilter, so every fact
            // is accepted here.
            if (!DependOnFactVariableValue)
            {
                return true;
            }

            bool testResult = false;
            bool testIsEmpty = string.IsNullOrWhiteSpace(this.Test);
            {

                // Same dimension resolution as in EvaluateFilter, except that the DTS fallback
                // uses the Dts property.
                string qnamePrefix = MyExtensions.GetPrefix(this.Dimension);
                string qnameLocalPart = MyExtensions.GetLocalName(this.Dimension);
                string qnameNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                if (qnamePrefix != null && !qnamePrefix.Equals(string.Empty))
                {
                    qnameNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(qnamePrefix);
                    if (string.IsNullOrEmpty(qnameNamespace))
                    {
                        qnameNamespace = Dts.NamsepaceManager.LookupNamespace(qnamePrefix);
                    }
                }
                XmlQualifiedName dimensionQName = new XmlQualifiedName(qnameLocalPart, qnameNamespace);

                Context itemContext = itemToFilter.ContextRef;
                if (itemContext.TypedMembers.Count == 0)
                {
                    if (this.Complement)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    bool added = false;
                    foreach (XElement typedMember in itemContext.TypedMembers)
                    {
                        string dimension = (string)typedMember.Attribute("dimension") ?? string.Empty;
                        qnamePrefix = MyExtensions.GetPrefix(dimension);
                        string typedDimensionLocalPart = MyExtensions.GetLocalName(dimension);
                        qnameNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                        if (qnamePrefix != null && !qnamePrefix.Equals(string.Empty))
                        {
                            qnameNamespace = itemToFilter.ParentInstance.NamespaceManager.LookupNamespace(qnamePrefix);
                        }
                        XmlQualifiedName typedDimensionQName = new XmlQualifiedName(typedDimensionLocalPart, qnameNamespace);

                        // Merges this filter's namespaces into the shared expression factory
                        // before the test is compiled; prefixes already registered keep their
                        // earlier URIs.
                        XPath2ExpressionFactory.Instance.Namespaces = namespaces;

                        if (!testIsEmpty)
                        {
                            // The test also sees the dependent fact variables, which the variable
                            // set builds from the given fact values.
                            testResult = this.EvaluateExpression<bool>(this.Test, variableSet, typedMember, variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false));
                        }

                        if (typedDimensionQName.Equals(dimensionQName) && ((testIsEmpty) || (testResult)))
                        {
                            added = true;
                            break;
                        }
                    }

                    // The same keep rule as in EvaluateFilter, applied to one fact.
                    if (this.Complement && !added)
                    {
                        return true;
                    }
                    else if (!this.Complement && added)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
