/*
 * Copies the content of an imported report into a target report, using an import DTO and tables,
 * and returns an int. Unit import has a rewrite flag.
 */
using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IImportContentService
    {
        int ImportReportContent(XBRLCoreDomain.Report.Report report, XBRLCoreDomain.Report.Report importedReport, ImportDto importDTO, List<TreeBasedTable> tables);
        void ImportUnits(XBRLCoreDomain.Report.Report report, Dictionary<string, string> units, bool rewrite);
    }
}
