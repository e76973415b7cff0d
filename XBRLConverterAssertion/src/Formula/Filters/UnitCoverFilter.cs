/*
 * An abstract base for unit-aspect filters that reports unit as the covered aspect when Cover is
 * set.
 */
using System.Collections.Generic;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Фильтр покрытия юнита
    /// </summary>
    public abstract class UnitCoverFilter : Filter, IAspectCoverFilter
    {
        public UnitCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
        {
        }

        private List<string> aspectCovered;

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                {
                    // The list is rebuilt on each covered read. When not covering, the field's
                    // last value is returned, which is null until a read happened with Cover true.
                    aspectCovered = new List<string>() { "unit" };
                }
                return aspectCovered;
            }
        }
    }
}
