using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.LogData;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Utilities;

namespace XBRLCoreService.Implementations.Calculate.DimensionValue
{
    /// <summary>
    /// Takes dimension values for the "AGC" controls from the result's object variable context, or
    /// from the subject variable context when the object one has no axes.
    /// </summary>
    public sealed class CalculateIndicatorsEvaluator : DimensionValueEvaluator
    {
        public CalculateIndicatorsEvaluator()
            : base("AGC")
        {
        }

        internal override string GetDimensionValue(string dimensionPrefix, string dimensionName)
        {
            // Throws if no variable with the "OBJFV_" prefix is present.
            var context = Variables.FirstOrDefault(x => x.Id.StartsWith("OBJFV_", StringComparison.Ordinal)).Context;
            if (context.ContextAxis.Count == 0)
                context = Variables.FirstOrDefault(x => x.Id.StartsWith("SUBJFV_", StringComparison.Ordinal)).Context;
            // Asked for typed dimensions only (their value is in Dimension.Value); throws if the
            // context has no typed dimension with this prefix and name.
            return context.ContextAxis.Where(x => x.MemberType == MemberType.Typed)
                .Select(x => x.Dimension)
                .FirstOrDefault(x => x.Prefix == dimensionPrefix && x.Name == dimensionName)!.Value;
        }
    }
}
