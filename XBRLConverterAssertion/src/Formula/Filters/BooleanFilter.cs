/*
 * Base for filters that combine sub-filters; it works out from the sub-filters whether the
 * combination depends on a fact variable's value.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public abstract class BooleanFilter : Filter
    {
        public override bool DependOnFactVariableValue
        {
            get
            {
                // The value is computed once and cached, and it is true if any sub-filter depends.
                // Sub-filters added after the first read do not change it, so SubFilters must be
                // filled before this is read.
                if (!isDependOnFactVariableValueSet)
                {
                    foreach (var filter in SubFilters)
                    {
                        isDependOnFactVariableValue |= filter.DependOnFactVariableValue;
                    }
                    isDependOnFactVariableValueSet = true;
                }
                return isDependOnFactVariableValue;
            }
        }

        private bool isDependOnFactVariableValueSet;
        private bool isDependOnFactVariableValue;

        public List<Filter> SubFilters { get; private set; } = new List<Filter>();


        public BooleanFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }
    }
}
