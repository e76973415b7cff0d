using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Keeps facts whose instant date equals a chosen boundary of the duration period of a fact
    /// bound to another variable.
    /// </summary>
    public class InstantDurationFilter : VariableDependentFilter, IAspectCoverFilter
    {

        public InstantDurationFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            Variable = (string?)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
            Boundary = (string?)resource.ResourceXElement.Attribute("boundary") ?? string.Empty;
        }

        public string Boundary { get; }
       
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "period" };
                }
                return aspectCovered;
            }
        }

        /// <summary>
        /// A fact is kept as soon as one bound fact matches, so each input fact appears at most
        /// once in the result. With no bound facts the result is empty, even when complemented.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> result = new List<FactItem>();
            // Instant and forever bound facts leave modelDate unchanged, so they are compared
            // against the current time or the date taken from an earlier bound fact.
            DateTime modelDate = DateTime.Now;
           
            List<FactItem> facts;
            if (variableSet.variableItems.ContainsKey(Variable))
            {
                facts = variableSet.variableItems[Variable];
            }
            else
            {
                facts = new List<FactItem>();
            }
            foreach (FactItem factItem in itemsToFilter)
            {
                foreach (FactItem modelFact in facts)
                {
                    if (modelFact.ContextRef.IsDurationPeriod)
                    {
                        if (Boundary == "start")
                        {
                            // For the start boundary the comparison date is the day before the
                            // period start. For example, a duration starting 2020-01-01 matches an
                            // instant of 2019-12-31.
                            modelDate = modelFact.ContextRef.PeriodStartDate.AddDays(-1);
                        }
                        else
                        {
                            // Any Boundary other than "start", empty included, uses the period end
                            // date.
                            modelDate = modelFact.ContextRef.PeriodEndDate;
                        }
                    }
                   
                    // When complemented, non-instant facts pass, and so do instants whose date
                    // differs from the current bound fact's date.
                    if ((!Complement
                        && factItem.ContextRef.IsInstantPeriod  && factItem.ContextRef.InstantDate.Equals(modelDate)) ||
                        (Complement && (!factItem.ContextRef.IsInstantPeriod || !factItem.ContextRef.InstantDate.Equals(modelDate))))
                    {
                        result.Add(factItem);
                        break;
                    }
                }
            }
            return result;
        }

        
        /// <summary>
        /// Sets the date CheckMatch compares against. A bound fact with no context, or whose period
        /// is not a duration, clears it, so no instant can match afterwards.
        /// </summary>
        public override void SetModelFact(FactItem modelFact)
        {
            if (modelFact.ContextRef != null && modelFact.ContextRef.IsDurationPeriod)
            {
                if (Boundary == "start")
                {
                    modelDate = modelFact.ContextRef.PeriodStartDate.AddDays(-1);
                }
                else
                {
                    modelDate = modelFact.ContextRef.PeriodEndDate;
                }
            }
            else
            {
                modelDate = null;
            }
        }

        private DateTime? modelDate = null;
        List<string>? aspectCovered;

        /// <summary>
        /// A fact with no context matches unless the filter is complemented. A complemented filter
        /// never returns true for a fact that has a context.
        /// </summary>
        public override bool CheckMatch(FactItem currentFact)
        {

            if (currentFact.ContextRef == null)
            {
                return !Complement;
            }
            if (modelDate != null && currentFact.ContextRef.IsInstantPeriod)
            {
                if (currentFact.ContextRef.InstantDate.Equals(modelDate))
                {
                    return !Complement;
                }
            }
            return false;
        }
    }
}
