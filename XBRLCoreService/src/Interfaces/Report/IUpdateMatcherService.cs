/*
 * Applies an UpdatedReport against a table and a report, and returns nothing.
 */
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IUpdateMatcherService
    {
        void Update(UpdatedReport updatedReport, TreeBasedTable table, XBRLCoreDomain.Report.Report report);
    }
}
