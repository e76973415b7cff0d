/*
 * Writes monitoring info under a tracker id and formats the same info as a message, where the
 * tracker and the state text are optional. The other methods return streams for a log by date,
 * cache files, report files and a single report, plus version and base-directory strings.
 */
using XBRLCoreDomain.Monitoring;

namespace XBRLCoreService.Interfaces.Log
{
    public interface ILogService
    {
        Task LogMonitoringInfo(MonitoringInfo info, Guid trackerId);
        string PrepareMonitoringLogMessage(MonitoringInfo info, Guid trackerId = default, string? stateInfo = null);
        Task<(Stream stream, DateTime logDt)> GetLogAsync(DateTime dt);
        Task<Stream> GetCacheFilesAsync(string taxonomyId, string entryPoint);
        Task<Stream> GetReportFilesAsync(string taxonomyId, string entryPoint);
        Task<Stream> GetReportFileAsync(string reportId);
        string Version();
        string GetBaseDir();
    }
}
