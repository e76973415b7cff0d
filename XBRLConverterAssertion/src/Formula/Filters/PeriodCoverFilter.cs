/*
 * Base for filters that act on the period aspect. When Cover is set, it reports "period" as the
 * covered aspect.
 */
using System.Collections.Generic;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public abstract class PeriodCoverFilter : Filter, IAspectCoverFilter
    {
        private List<string> aspectCovered;

        public PeriodCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
        {
        }

        public override List<string> AspectCovered
        {
            get
            {
                // A new list is built on each read while Cover is true. When Cover is false, the
                // field is returned as it stands, which is null unless an earlier read set it.
                if (Cover)
                {
                    aspectCovered = new List<string>() { "period" };
                }

                return aspectCovered;
            }
        }
    }
}
