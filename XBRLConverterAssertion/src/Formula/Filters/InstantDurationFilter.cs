/*
 * Filters facts by comparing their instant date with a date taken from a duration-period fact
 * bound to another variable. With boundary "start" that date is the day before the period start;
 * with any other boundary it is the period end. EvaluateFilter checks each input fact against
 * every bound fact. SetModelFact and CheckMatch test one fact at a time: SetModelFact stores the
 * date in a field, and CheckMatch reads it, so SetModelFact must run first.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class InstantDurationFilter : VariableDependentFilter, IAspectCoverFilter
    {

        public InstantDurationFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // Missing attributes become empty strings. An empty Boundary acts like any value other
            // than "start", so the period end is used.
            Variable = (string?)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
            Boundary = (string?)resource.ResourceXElement.Attribute("boundary") ?? string.Empty;
        }

        public string Boundary { get; }
       
        /// <summary>
        /// While Cover is set, each read builds a new one-entry list. Otherwise the getter returns
        /// whatever the field last held, which is null until a covered read happens.
        /// </summary>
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

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> result = new List<FactItem>();
            // Only duration bound facts set modelDate; instant and forever bound facts are skipped.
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
                bool matched = false;
                foreach (FactItem modelFact in facts)
                {
                    // Instant and forever bound facts give no date, so they can never mark the
                    // input fact as matched.
                    if (!modelFact.ContextRef.IsDurationPeriod)
                    {
                        continue;
                    }
                    {
                        if (Boundary == "start")
                        {
                            // A period that starts on the first of a month gives the last day of
                            // the month before, so it lines up with an instant fact at the close
                            // of the prior period.
                            modelDate = modelFact.ContextRef.PeriodStartDate.AddDays(-1);
                        }
                        else
                        {
                            modelDate = modelFact.ContextRef.PeriodEndDate;
                        }
                    }
                   
                    // When complemented, a fact passes only if no bound fact matches it.
                    if (factItem.ContextRef.IsInstantPeriod && factItem.ContextRef.InstantDate.Equals(modelDate))
                    {
                        matched = true;
                        break;
                    }
                }
                // With no bound facts, nothing passes, whether or not the filter is complemented.
                if (facts.Count > 0 && matched != Complement)
                {
                    result.Add(factItem);
                }
            }
            return result;
        }

        
        /// <summary>
        /// Clears the stored date for a fact with no context or a non-duration period. A later
        /// CheckMatch then treats every instant fact as unmatched.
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
        /// returns true for a fact with a context that does not match.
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
            return Complement;
        }
    }
}
