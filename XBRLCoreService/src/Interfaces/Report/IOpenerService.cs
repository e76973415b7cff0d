/*
 * Opens tables of a report by id under an IState: one table first, one role with a set of role
 * names, all roles, or a chosen set of roles. The last two stream their tables asynchronously, and
 * GetReportAsync returns the report itself.
 */
using XBRLCoreDomain.Table;
using XBRLCoreService.StateMachine;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IOpenerService
    {
        Task<TreeBasedTable> FirstAsync(string reportId, IState state);
        Task<TreeBasedTable> OpenAsync(string reportId, string roleName, string[] roleNames, IState state);
        IAsyncEnumerable<TreeBasedTable> OpenAllRolesAsync(string reportId, IState state);
        IAsyncEnumerable<TreeBasedTable> OpenRolesAsync(string reportId, IEnumerable<string> roleNames, IState state);
        Task<XBRLCoreDomain.Report.Report> GetReportAsync(string reportId, IState state);
    }
}
