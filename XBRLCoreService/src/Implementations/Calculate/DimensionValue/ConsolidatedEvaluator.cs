/*
 * Selects "AGCP" controls and builds targets that mix subject and object: the subject variable's
 * non-typed filters plus the object variable's typed dimension filters. Typed values come from the
 * first "OBJFV_" variable's context. The one exception is the dim-int subject reporting dimension,
 * which always gets Constants.Summary.
 */
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.LogData;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Utilities;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Calculate.DimensionValue
{
    public sealed class ConsolidatedEvaluator : DimensionValueEvaluator
    {
        public ConsolidatedEvaluator()
            : base("AGCP")
        {
        }

        internal override string GetDimensionValue(string dimensionPrefix, string dimensionName)
        {
            // Checked before the variables, so this dimension never reads a context and needs no
            // match there.
            if (dimensionName == "ID_SubjectReportingTaxis" && dimensionPrefix == "dim-int")
                return Constants.Summary;

            // Asked for typed dimensions only (their value is in Dimension.Value), as in CalculateIndicatorsEvaluator.
            return Variables.FirstOrDefault(x => x.Id.StartsWith("OBJFV_", StringComparison.Ordinal)).Context.ContextAxis.Where(x => x.MemberType == MemberType.Typed)
                .Select(x => x.Dimension)
                .FirstOrDefault(x => x.Prefix == dimensionPrefix && x.Name == dimensionName)!.Value;
        }

        public override IEnumerable<Filter> GetTargetFilters(ValueAssertion valueAssertion)
        {
            var subjectFilters = valueAssertion.FactVariables.FirstOrDefault(x => x.Id.StartsWith("SUBJFV_", StringComparison.Ordinal))
                .Filters.Where(x => x is not TypedDimensionFilter);
            var objectFilters = valueAssertion.FactVariables.FirstOrDefault(x => x.Id.StartsWith("OBJFV_", StringComparison.Ordinal))
                .Filters.Where(x => x is TypedDimensionFilter);

            // Union also drops any repeated filter, by the filters' default equality.
            return subjectFilters.Union(objectFilters);
        }
    }
}
