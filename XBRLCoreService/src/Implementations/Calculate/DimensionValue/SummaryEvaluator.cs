/*
 * Selects "AGSC" controls and gives Constants.Summary as every typed dimension's value, without
 * reading Variables.
 */
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Calculate.DimensionValue
{
    public sealed class SummaryEvaluator : DimensionValueEvaluator
    {
        public SummaryEvaluator()
            : base("AGSC")
        {
        }

        internal override string GetDimensionValue(string dimensionPrefix, string dimensionName)
        {
            return Constants.Summary;
        }
    }
}
