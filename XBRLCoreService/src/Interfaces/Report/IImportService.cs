/*
 * All methods except unit import take an IState and return a sequence of strings. Their sources
 * are a consolidation DTO, an uploaded file DTO, a raw stream, or other report ids. Unit import
 * takes a rewrite flag and a map of units instead.
 */
using XBRLCoreService.DTO;
using XBRLCoreService.StateMachine;

namespace XBRLCoreService.Interfaces.Report
{
    public interface IImportService
    {
        Task<IEnumerable<string>> ConsoidatedAsync(ConsolidatedDTO consolidatedDTO, IState state);
        Task<IEnumerable<string>> ImportReportAsync(ImportFileDto importDTO, IState state);
        Task<IEnumerable<string>> ImportStreamAsync(Stream importedReport, string reportId, bool rewrite, IState state);
        Task<IEnumerable<string>> ImportReportsAsync(string reportId, string[] importedReportIds, IState state);
        Task ImportUnitsAsync(string reportId, bool rewrite, Dictionary<string, string> units);
        Task<IEnumerable<string>> SummaryAsync(ConsolidatedDTO consolidatedDTO, IState state);
    }
}
