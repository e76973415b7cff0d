/*
 * Compares one named dimension between a tested fact and the fact bound to another variable.
 * EvaluateFilter only stores the DTS and namespaces and returns the input list unchanged, so
 * matching happens through SetModelFact followed by CheckMatch. The first SetModelFact call turns
 * the prefixed Dimension into a qualified name and reuses it afterwards. It also records that
 * fact's value for the dimension, which CheckMatch then tests against.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /**
    * Фильтр соответствия измерений (для OPTIONAL фильтров). Требуется, чтобы значение указанного измерения
    * в тестируемом факте и в Model Fact было одинаковым (или отсутствовало в обоих). Прочие измерения не проверяются.
    */
    public class MatchDimensionFilter : MatchFilter, IDimensionsCoverFilter, IAspectCoverFilter
    {
        /// <summary>
        /// Holds the raw "prefix:local" text from the dimension attribute. The resolved name lives
        /// in the private field below.
        /// </summary>
        public string Dimension { get; internal set; }

        public FactItemDimension? CurrentModelDimension { get; internal set; }

        private XmlQualifiedName? dimension = null;

        private readonly VariableSet? _variableSet;

        public MatchDimensionFilter(Resource resource, DTS dts, VariableSet? variableset) : base(resource, dts)
        {
            Dimension = (string?)resource.ResourceXElement.Attribute("dimension") ?? string.Empty;
            _variableSet = variableset;
        }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "dimensions" };
                }
                return aspectCovered;
            }
        }
        List<string>? aspectIncludeDimension;
        /// <summary>
        /// The include list holds the prefixed Dimension text as written, not the resolved
        /// qualified name. It is created once and kept.
        /// </summary>
        public virtual List<string>? AspectIncludeDimension
        {
            get
            {
                if (Cover)
                {
                    return aspectIncludeDimension ?? (aspectIncludeDimension = new List<string> { Dimension });
                }
                return null;
            }
        }

        public virtual List<string>? AspectExcludeDimension
        {
            get
            {
                return null;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            return itemsToFilter;
        }

        private void InitFilteredDimension(XElement element)
        {
            string[] match = Dimension.Split(':');
            // Exactly one colon is required, so both an unprefixed name and a name with extra
            // colons throw.
            if (match.Length != 2)
            {
                throw new Exception("Некорректное описание оси для фильтра MatchDimensionFilter (\"" + Dimension
                        + "\")");
            }
            // The namespace is resolved by trying, in order, the prefix in scope on the model
            // fact's context element, the parent document's namespace manager, the DTS namespace
            // manager, and finally the parent document's target namespace.
            XNamespace ns = element.GetNamespaceOfPrefix(match[0]);
            string nsString;
            if (ns != null)
            {
                nsString = ns.NamespaceName;
            }
            else
            {
                nsString = _variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(match[0]);
                if (string.IsNullOrEmpty(nsString))
                {
                    nsString = Dts.NamsepaceManager.LookupNamespace(match[0]);
                }
                if (nsString == null || nsString.Equals(string.Empty))
                {
                    nsString = _variableSet.ParentLink.ParentDocument.TargetNamespace;
                }
            }

            this.dimension = new XmlQualifiedName(match[1], nsString);

        }

        public override void SetModelFact(FactItem modelFact)
        {
            // The name is resolved only once, from the first model fact's context. Later model
            // facts reuse it, even if their prefixes would differ.
            if (dimension == null)
            {
                InitFilteredDimension(modelFact.ContextRef.ContextElement);
            }
            // This is null when the model fact's context lacks the dimension. CheckMatch then
            // requires the tested fact to lack it too.
            CurrentModelDimension = modelFact.ContextRef.GetDimensionItemByName(dimension);
        }

        public override bool CheckMatch(FactItem currentFact)
        {
            
            // When the bound fact has the dimension, the tested fact must hold the same value.
            // When it does not, the tested fact must also lack it. Complement inverts the result.
            if (this.CurrentModelDimension != null)
            {
                // Looks up the dimension by the model item's id rather than by the resolved name.
                // The value must then be equal for a match.
                FactItemDimension? dimItem = currentFact.ContextRef.GetDimensionItemById(CurrentModelDimension.Id);
                if (dimItem != null && dimItem.Value.Equals(CurrentModelDimension.Value))
                    return !Complement;
            }
            else
            {
                if (currentFact.ContextRef.GetDimensionItemByName(dimension) == null)
                    return !Complement;
            }

            return Complement;
        }
    }
}
