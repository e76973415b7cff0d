/*
 * Base for choosing which controls run, through ControlsName, and for turning one failing result
 * into target filters and typed dimension values. The caller sets Variables to that result's
 * variables before either call.
 */
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.LogData;

namespace XBRLCoreService.Implementations.Calculate.DimensionValue
{
    public abstract class DimensionValueEvaluator
    {
        protected DimensionValueEvaluator(string controlsName)
        {
            ControlsName = controlsName;
        }

        internal string ControlsName { get; set; }

        internal List<LogAssertionVariableData> Variables { get; set; }

        internal abstract string GetDimensionValue(string dimensionPrefix, string dimensionName);

        public virtual IEnumerable<Filter> GetTargetFilters(ValueAssertion valueAssertion) =>
            valueAssertion.FactVariables.FirstOrDefault(x => x.Id.StartsWith("SUBJFV_", StringComparison.Ordinal)).Filters;
    }
}
