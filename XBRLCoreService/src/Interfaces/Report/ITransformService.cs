/*
 * Converts a report into an XBRL Instance and back. The two async loaders share one signature,
 * default checkBelonging to false and return sequences of strings.
 */
using XBRLInstance;

namespace XBRLCoreService.Interfaces.Report
{
    public interface ITransformService
    {
        Instance GetXbrlReport(XBRLCoreDomain.Report.Report report);
        Task<IEnumerable<string>> TransformInstanceToReportAsyncTemporary(Instance instance, XBRLCoreDomain.Report.Report report, bool checkBelonging = false);
        /// <summary>Пишет отчет из экземпляра XBRL в хранилище; возвращает ошибки загрузки</summary>
        Task<IEnumerable<string>> TransformInstanceToReportAsync(Instance instance, XBRLCoreDomain.Report.Report report, bool checkBelonging = false);
    }
}
