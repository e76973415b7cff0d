/*
 * Pairs a variable-dependent filter with the position of the earlier fact variable it reads; the
 * position stays -1 until one is assigned.
 */
using XBRLConverter.Assertion.Formula.Filters;

namespace XBRLConverter.Assertion.Formula
{
    public class VariableDependentFilterCombinationData
    {
        public VariableDependentFilter Filter { get; set; }

        public int ModelVariableIndex { get; set; }

        public VariableDependentFilterCombinationData(VariableDependentFilter filter)
        {
            this.Filter = filter;
            this.ModelVariableIndex = -1;
        }
    }
}
