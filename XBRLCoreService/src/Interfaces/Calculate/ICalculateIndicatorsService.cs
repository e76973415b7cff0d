/*
 * Declares one operation, which takes a report and a DimensionValueEvaluator, can be limited by a
 * role name, and returns a report.
 */
using XBRLCoreService.Implementations.Calculate.DimensionValue;

namespace XBRLCoreService.Interfaces.Calculate
{
    public interface ICalculateIndicatorsService
    {
        Task<XBRLCoreDomain.Report.Report> EvaluateAG_ControlsAsync(XBRLCoreDomain.Report.Report report, DimensionValueEvaluator dimensionValueEvaluator, string roleName = null);
    }
}
