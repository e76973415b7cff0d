/*
 * Updates key state on a table; the report argument is optional.
 */
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IUnidataTemplatePreparator
    {
        void UpdateHasKey(TreeBasedTable table, XBRLCoreDomain.Report.Report report = null);
    }
}
