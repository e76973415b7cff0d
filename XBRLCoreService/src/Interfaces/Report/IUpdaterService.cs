/*
 * Applies an UpdatedReport asynchronously to the report with the given id.
 */
using XBRLCoreDomain.Report;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IUpdaterService
    {
        Task UpdateAsync(string reportId, UpdatedReport updatedReport);
    }
}
