/*
 * Matches a table against a report under an IState and returns a table. The helpers build a cell
 * from a fact and a keyed UniDataTemplate, and clone a fact against a UniData template.
 */
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;
using XBRLCoreService.StateMachine;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IOpenMatcherService
    {
        UniData CloneWithEnteredByUserValues(UniData fact, UniData uniDataTemplate);
        Cell CreateCell(TreeBasedTable table, UniData fact, KeyValuePair<string, UniDataTemplate> uniDataTemplate);
        TreeBasedTable Match(TreeBasedTable table, XBRLCoreDomain.Report.Report report, IState state);
    }
}
