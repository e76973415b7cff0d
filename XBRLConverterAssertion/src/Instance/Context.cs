/*
 * Parses one XBRL context element into its entity identifier, period kind and dates, and scenario
 * dimension members. The constructor walks the context's children once and passes entity, period
 * and scenario elements to their Process methods, which fill the public properties. Each scenario
 * member is registered in the DTS's shared usedDimensions table, so a given axis key gets the same
 * integer Id in every context. The Dimensions list is then sorted by that Id, and
 * GetDimensionItemById depends on that order. Period dates that are not set stay
 * DateTime.MinValue, which marks "no date".
 */
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using System;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Assertion.Instance
{
    public class Context
    {
        /// <summary>
        /// Set only by a startDate child; IsDurationPeriod also folds in forever periods.
        /// </summary>
        bool isDurationPeriod;
        readonly DTS dts;

        public XElement ContextElement { get; set; }
        public XElement PeriodElement { get; set; }
        public string Id { get; set; }
        public bool IsInstantPeriod { get; set; }
        /// <summary>
        /// True for a forever period or when a startDate was seen; a period with only an instant
        /// child leaves it false.
        /// </summary>
        public bool IsDurationPeriod => IsForeverPeriod || isDurationPeriod;
        public bool IsForeverPeriod { get; set; }
        public XElement EntityElement { get; set; }
        public string Identifier { get; set; }
        public string IdentifierScheme { get; set; }
        public XElement ScenarioElement { get; set; }
        /// <summary>
        /// One entry per explicit or typed scenario member, sorted ascending by Id once the
        /// constructor finishes.
        /// </summary>
        public List<FactItemDimension> Dimensions { get; } = new List<FactItemDimension>();
        /// <summary>
        /// Raw member elements, kept in document order alongside the parsed Dimensions.
        /// </summary>
        public List<XElement> ExplicitMembers { get; } = new List<XElement>();
        public List<XElement> TypedMembers { get;} = new List<XElement>();

        public DateTime PeriodStartDate { get; set; }
        public DateTime PeriodEndDate { get; set; }
        public DateTime InstantDate { get; set; }

        internal Context(XElement context, DTS dtsInstance)
        {
            dts = dtsInstance;
            ContextElement = context;
            Id = ContextElement.Attribute("id").Value;
            // MinValue marks an absent date: a missing startDate or endDate leaves its property
            // here, and ValidatePeriod tests against it.
            PeriodStartDate = DateTime.MinValue;
            PeriodEndDate = DateTime.MinValue;
            // Children are matched by local name only, so any prefix or namespace is accepted;
            // children with other names are ignored.
            foreach (XElement node in ContextElement.Elements())
            {
                if (node.Name.LocalName.Equals("entity"))
                {
                    EntityElement = node;
                    ProcessEntity(node);
                }
                else if (node.Name.LocalName.Equals("period"))
                {
                    PeriodElement = node;
                    ProcessPeriod(node);
                }
                else if (node.Name.LocalName.Equals("scenario"))
                {
                    ScenarioElement = node;
                    ProcessScenario(node);
                }
            }
            // Sorting by the DTS-wide Id lets GetDimensionItemById stop early and gives contexts
            // with the same axes the same order.
            Dimensions.Sort((x, y) => x.Id.CompareTo(y.Id));
        }
        
        /// <summary>
        /// Identifier fields start empty, so a context without an identifier child has empty
        /// strings rather than null; with several identifier children the last one wins.
        /// </summary>
        private void ProcessEntity(XElement entityNode)
        {
            Identifier = string.Empty;
            IdentifierScheme = string.Empty;
            foreach (XElement node in entityNode.Elements())
            {
                if (node.Name.LocalName.Equals("identifier"))
                {
                    ProcessIdentifier(node);
                }
            }
        }

        private void AddDimensionItemInfo(string typeCode, string source, XElement element)
        {
            // The dimension attribute is a QName such as prefix:Axis, and its prefix is resolved
            // against the member element's in-scope namespaces.
            string QNDimensionName = element.Attribute("dimension").Value;
            string[] items = QNDimensionName.Split(':');
            // Throws when the name has no colon or more than one.
            if (items.Length != 2)
                throw new Exception("Неправильная структура имя (\"" + QNDimensionName + "\")");
            XNamespace ns = element.GetNamespaceOfPrefix(items[0]);
            // The key joins source, member kind and the expanded axis name. For example, an
            // explicit member with dimension ns:Axis, where ns is bound to N, gives
            // "scenario:e:N:Axis", so explicit and typed use of one axis get separate entries.
            string key = source + ":" + typeCode + ":" + ns.NamespaceName + ":" + items[1];
            // The first time a key is seen, it takes the next usedDimensionIndex as its Id; later
            // contexts reuse that entry, so each key keeps one Id across contexts.
            if (!dts.usedDimensions.TryGetValue(key, out UsedDimension dim))
            {
                dim = new UsedDimension {Id = dts.usedDimensionIndex, OriginalName = QNDimensionName, Axis = new XmlQualifiedName(items[1], ns.NamespaceName) };
                dts.usedDimensionIndex++;
                dts.usedDimensions.Add(key, dim);
            }
            // The member's text becomes Value as an unqualified name; for a typed member that is
            // the concatenated text of its content.
            FactItemDimension factDim = new FactItemDimension {Id = dim.Id, Dimension = dim, Value = new XmlQualifiedName(element.Value) };
            Dimensions.Add(factDim);
        }

        public FactItemDimension GetDimensionItemByName(XmlQualifiedName dimensionName)
        {
            // Linear search on the axis's expanded name; returns null when this context has no
            // member for that axis.
            return Dimensions.FirstOrDefault(x => x.Dimension.Axis.Equals(dimensionName));
        }

        /// <summary>
        /// Relies on Dimensions being sorted by Id, so the scan stops at the first larger Id.
        /// Example: with Ids 2, 5 and 9, id 4 returns null after checking 2 and 5.
        /// </summary>
        public FactItemDimension GetDimensionItemById(int id)
        {
            foreach (var dim in Dimensions)
            {
                if (dim.Id == id) return dim;
                if (id < dim.Id) break;
            }
            return null;
        }

        private void ProcessScenario(XElement scenarioNode)
        {
            ScenarioElement = scenarioNode;
            foreach (XElement node in scenarioNode.Elements())
            {
                if (node.Name.LocalName.Equals("explicitMember"))
                {
                    ExplicitMembers.Add(node);
                    // The "e" and "t" tags keep explicit and typed registrations of the same axis
                    // apart in the key.
                    AddDimensionItemInfo("e", "scenario", node);
                }
                else if (node.Name.LocalName.Equals("typedMember"))
                {
                    TypedMembers.Add(node);
                    AddDimensionItemInfo("t", "scenario", node);
                }
            }
        }
        private void ProcessIdentifier(XElement identifierNode)
        {
            Identifier = identifierNode.Value;
            // IdentifierScheme keeps its empty default when the scheme attribute is absent.
            if (identifierNode.Attribute("scheme")?.Value != null)
            {
                IdentifierScheme = identifierNode.Attribute("scheme").Value;
            }
        }
        private void ProcessPeriod(XElement periodNode)
        {
            // All three kind flags are cleared first, then set by whichever child elements appear.
            IsInstantPeriod = false;
            IsForeverPeriod = false;
            isDurationPeriod = false;
            foreach (XElement node in periodNode.Elements())
            {
                if (node.Name.LocalName.Equals("instant"))
                {
                    IsInstantPeriod = true;
                    // TryParse uses the thread culture, which InstanceDocument sets to invariant
                    // before contexts are read; unparseable text yields DateTime.MinValue.
                    DateTime.TryParse(node.Value, out DateTime typeTime);
                    InstantDate = typeTime;
                }
                else if (node.Name.LocalName.Equals("forever"))
                {
                    IsForeverPeriod = true;
                }
                else if (node.Name.LocalName.Equals("startDate"))
                {
                    isDurationPeriod = true;
                    DateTime.TryParse(node.Value, out DateTime typeTime);
                    PeriodStartDate = typeTime;
                }
                else if (node.Name.LocalName.Equals("endDate"))
                {
                    // endDate alone does not mark a duration; only startDate sets that flag.
                    DateTime.TryParse(node.Value, out DateTime typeTime);
                    PeriodEndDate = typeTime;
                }
            }
        }

        /// <summary>
        /// Compares the dates only when both were parsed, that is when neither is MinValue, and
        /// formats a resource message with the context Id when the end precedes the start.
        /// </summary>
        private void ValidatePeriod()
        {
            if (PeriodStartDate.Equals(DateTime.MinValue) == false && PeriodEndDate.Equals(DateTime.MinValue) == false)
            {
                if (PeriodEndDate < PeriodStartDate)
                {
                    string message = AssemblyResources.GetName("PeriodEndDateLessThanPeriodStartDate");
                    StringBuilder errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(message, Id);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as two elements differ. It checks descendant counts first, then
        /// each child pair by position: names, whether they have children, leaf values and
        /// attributes, recursing into pairs that both have children.
        /// </summary>
        private bool HaveDiferentStructure(XElement elementA, XElement elementB)
        {
            if (elementA.Descendants().Count() != elementB.Descendants().Count())
            {
                return true;
            }
            // проверка одинаковей структуры списка контекстов                
            for (int index = 0; index < elementA.Elements().Count(); index++)
            {
                XElement elementcontextA = elementA.Elements().ElementAt(index);
                XElement contextB = elementB.Elements().ElementAt(index);
                if (elementcontextA.Name != contextB.Name)
                {
                    return true;
                }                
                if (elementcontextA.HasElements && (contextB.HasElements == false) || (contextB.HasElements == false) && elementcontextA.HasElements)
                {
                    return true;
                }
                if (elementcontextA.HasElements == false && contextB.HasElements == false)
                {
                    // Numeric leaves compare through the CompareElementValue extension rather than
                    // by text.
                    if (elementcontextA.IsNumeric())
                    {
                        if (elementcontextA.CompareElementValue(contextB) == false)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Leaves whose schema type is boolean compare after mapping 1 and 0 to
                        // true and false, so "1" equals "true".
                        if (elementcontextA.GetSchemaInfo().SchemaType != null && elementcontextA.GetSchemaInfo().SchemaType.TypeCode == XmlTypeCode.Boolean)
                        {
                            string aValue = NormalizeBooleanValue(elementcontextA);
                            string bValue = NormalizeBooleanValue(contextB);
                            if (aValue.Equals(bValue) == false)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // текст в текстовых полях                            
                            if (elementcontextA.Value.Equals(contextB.Value) == false)
                            {
                                return true;
                            }
                        }
                    }
                    
                }
                if (elementcontextA.Attributes() == null) //если аттрибутов нет
                {
                    if (contextB.Attributes() != null)
                    {
                        return true;
                    }
                    //структуру считаем одинаковой
                }
                else
                {
                    // Attribute counts must match before the normalized lists are paired by index.
                    if (elementcontextA.Attributes().Count() != contextB.Attributes().Count())
                    {
                        //нет одного аттрибута - структура разная
                        return true;
                    }                                        
                    // Both sides go through the same NormalizeAttrs call before they are paired by
                    // index.
                    IEnumerable<XAttribute> attrsA = Normalization.NormalizeAttrs(elementcontextA, true);                    
                    IEnumerable<XAttribute> attrsB = Normalization.NormalizeAttrs(contextB, true);
                    for (int i = 0; i < attrsA.Count(); i++)
                    {
                        XAttribute attrA = attrsA.ElementAt(i);
                        XAttribute attrB = attrsB.ElementAt(i);                        

                        if (attrA.Name != attrB.Name)
                        {
                            return true;
                        }
                        //проверка со Значение на NaN
                        if (attrA.Value.Equals("NaN"))
                        {
                            // A NaN attribute value on the first element counts as a difference
                            // even when the second has the same value.
                            return true;
                        }
                        if (attrA.Value != attrB.Value)
                        {
                            return true;
                        }
                    }
                        
                    // Recursion happens only on this branch, after all attributes have matched.
                    if (elementcontextA.HasElements && contextB.HasElements)
                    {
                        if (HaveDiferentStructure(elementcontextA, contextB))
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the lexical forms 1 and 0 to true and false; any other text passes through
        /// unchanged.
        /// </summary>
        private string NormalizeBooleanValue(XElement node)
        {
            if (node.Value.Equals("1"))
            {
                return "true";
            }
            if (node.Value.Equals("0"))
            {
                return "false";
            }
            return node.Value;
        }
    }
}
