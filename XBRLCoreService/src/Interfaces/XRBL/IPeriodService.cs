/*
 * Sets periods on a table from evaluation information and a context period, asynchronously.
 */
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;

namespace XBRLCoreService.Interfaces.XRBL
{
    public interface IPeriodService
    {
        Task SetPeriodAsync(EvaluationalInformation evaluationalInfo, TreeBasedTable table, ContextPeriod contextPeriod);
    }
}
