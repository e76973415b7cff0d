/*
 * Gathers diagnostic data for one report into a single zip stream. It collects the report folder
 * archive, the cache folder archive for the report's taxonomy and entry point, the XBRL-XML report
 * and today's log. Each piece is fetched in its own try block. A failing piece is logged and left
 * out of the archive, so the rest are still returned. Services come from the service provider in
 * the constructor. The cache lookup first reads the stored report description to find its taxonomy
 * version and entry point.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using XBRLCoreDomain.Monitoring;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Log;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Log
{
    public class TestInfoService : ITestInfoService
    {
        private readonly ILogService logService;
        private readonly IReportService reportService;
        private readonly IStorage reportStorage;
        private readonly ILogger<TestInfoService> logger;

        public TestInfoService(IServiceProvider serviceProvider, ILogger<TestInfoService> logger)
        {
            this.logger = logger;
            
            // Use dependency injection to get required services directly
            logService = serviceProvider.GetService<ILogService, LogService>();
            reportService = serviceProvider.GetService<IReportService, Report.ReportService>();
            reportStorage = serviceProvider.GetService<IStorage, Caching.ReportFileStorage>();
        }

        public async Task<Stream> GetTestInfoAsync(string reportId)
        {
            // Each entry pairs the file name used inside the zip with its content stream, in the
            // order added.
            var streams = new List<(string fileName, Stream stream)>();
            
            // 1. Получает отчет XbrlReportUnidata, используя LogService.GetReportFileAsync
            try
            {
                var reportStream = await logService.GetReportFileAsync(reportId);
                streams.Add(($"reportUnidata_{reportId}.zip", reportStream));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Ошибка при получении отчета в формате Unidata");
            }
            
            // 2. Получает Cache файлы, используя LogService.GetCacheFilesAsync
            try
            {
                // A report missing from storage or a missing cache folder throws here, and the
                // archive then has no cache entry.
                var cacheStream = await GetReportCashe(reportId);
                streams.Add(($"cashe.zip", cacheStream));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка при получении кэша");
            }

            // 3. Получает XBRL XML отчет
            try
            {
                var xmlReportStream = await reportService.GetXbrlXmlReportAsync(reportId);
                streams.Add(($"xbrlReport_{reportId}.xml", xmlReportStream));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка при получении отчета в формате XBRL-XML");
            }

            // 4. Получает журнал регистрации за текущий день и добавляет его в архив
            try
            {
                var log = await logService.GetLogAsync(DateTime.Now);
                // The entry name uses ToShortDateString, so its format follows the current
                // culture, while the log file itself is found by the dd.MM.yyyy pattern.
                streams.Add(($"log_{DateTime.Now.Date.ToShortDateString()}.txt", log.stream));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка при получении лога");
            }
            
            // The zip holds only the entries that were fetched; if every step failed, it is built
            // from an empty list.
            return ArchiveHelper.SaveStreamsToZip(streams);
        }

        private async Task<Stream> GetReportCashe(string reportId)
        {
            // The stored report description supplies the taxonomy version and entry point that
            // locate the cache folder. If the lookup yields null, the property access throws, and
            // step 2 catches and logs it.
            var report = await reportStorage.FindObjectAsync<XBRLCoreDomain.ReportDescription>(reportId);
            return await logService.GetCacheFilesAsync(report.TaxonomyVersion, report.EntryPoint);
        }
    }
}
