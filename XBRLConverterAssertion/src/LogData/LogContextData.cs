/*
 * Copies an instance context into a form for logging: its id, its period dates, and the explicit
 * and typed dimension members found in its scenario element. LoadData is the entry point. It
 * overwrites earlier values and rebuilds ContextAxis, so one object can be reloaded from several
 * contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.LogData
{
    public class LogContextData
    {
        public string ContextRefName { get; set; }
        /// <summary>
        /// Holds the instant date for instant contexts, otherwise the period start.
        /// </summary>
        public DateTime? FirstDate { get; set; }
        /// <summary>
        /// Holds the period end for duration contexts; null for instant ones.
        /// </summary>
        public DateTime? SecondDate { get; set; }
        public List<LogContextDimensionData> ContextAxis { get; } = new List<LogContextDimensionData>();
        public void LoadData(Context context)
        {
            // A null context is ignored and leaves any previously loaded values in place.
            if (context != null)
            {
                this.ContextRefName = context.Id;
                if (context.IsInstantPeriod)
                {
                    this.FirstDate = context.InstantDate;
                    this.SecondDate = null;
                }
                else
                {
                    this.FirstDate = context.PeriodStartDate;
                    this.SecondDate = context.PeriodEndDate;
                }
                // Cleared before reloading so that members from an earlier context do not
                // accumulate.
                this.ContextAxis.Clear();
                // Only the scenario element is read for dimensions.
                this.LoadDimensionsFromSource(context.ScenarioElement);
            }
        }

        /// <summary>
        /// A null source adds nothing, and children other than explicitMember and typedMember are
        /// skipped.
        /// </summary>
        private void LoadDimensionsFromSource(System.Xml.Linq.XElement source)
        {
            if (source != null)
            {
                foreach (var element in source.Elements())
                {
                    // Explicit Memember
                    if (element.Name.LocalName.Equals("explicitMember"))
                    {
                        // The dimension attribute and member text must be prefixed QNames whose
                        // prefix is in scope at the scenario element. For "ex:RegionAxis" the
                        // parts are prefix "ex" and name "RegionAxis"; an unprefixed value has no
                        // second part, so indexing [1] throws.
                        var dimension = element.GetAttributeValue("dimension").Split(':');
                        var domain = element.Value.Split(':');
                        LogContextDimensionData explicitMember = new LogContextDimensionData()
                        {
                            MemberType = MemberType.Explicit,
                            Dimension = new LogConceptData()
                            {
                                Namespace = source.GetNamespaceOfPrefix(dimension[0]).NamespaceName,
                                Prefix = dimension[0],
                                Name = dimension[1]
                            },
                            Domain = new LogConceptData()
                            {
                                Namespace = source.GetNamespaceOfPrefix(domain[0]).NamespaceName,
                                Prefix = domain[0],
                                Name = domain[1]
                            }
                        };
                        this.ContextAxis.Add(explicitMember);
                    }
                    // Typed Member
                    else if (element.Name.LocalName.Equals("typedMember"))
                    {
                        var dimension = element.GetAttributeValue("dimension").Split(':');
                        // The typed value is the first child element, and First throws when there
                        // is none. Its text goes on Dimension.Value and its element name becomes
                        // the Domain.
                        var domainElement = element.Elements().First();
                        // The Domain prefix is looked up from the namespace, the reverse of the
                        // explicit case, and is null when no in-scope prefix maps to it.
                        LogContextDimensionData typedMember = new LogContextDimensionData()
                        {
                            MemberType = MemberType.Typed,
                            Dimension = new LogConceptData()
                            {
                                Namespace = source.GetNamespaceOfPrefix(dimension[0]).NamespaceName,
                                Prefix = dimension[0],
                                Name = dimension[1],
                                Value = domainElement.Value
                            },
                            Domain = new LogConceptData()
                            {
                                Namespace = domainElement.Name.NamespaceName,
                                Prefix = source.GetPrefixOfNamespace(domainElement.Name.NamespaceName),
                                Name = domainElement.Name.LocalName
                            }
                        };

                        this.ContextAxis.Add(typedMember);
                    }
                }
            }
        }
    }

}
