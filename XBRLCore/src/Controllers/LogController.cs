/*
 * Serves diagnostic downloads and status data: daily log files, zipped cache, report and test
 * archives, the service version, the base directory and monitoring snapshots. File endpoints pass
 * a stream-producing lambda and a download name to AspectFileRequestAsync. Value endpoints go
 * through AspectFuncRequestAsync. ILogService backs every endpoint except GetTestInfo, which uses
 * ITestInfoService.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using XBRLCoreService.Interfaces.Log;
using XBRLCoreService.Scheduler;
using XBRLCoreService.StateMachine;
using XBRLCoreService.Utilities;

namespace XBRLCore.Controllers
{
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class LogController : BaseController<LogController>
    {
        private readonly ILogService logService;
        private readonly ITestInfoService testInfoService;
        private readonly string controllerName = "LogController";
        public LogController(
            ILogger<LogController> logger,
            ILogService logService,
            ITestInfoService testInfoService
            ) : base(logger)
        {
            this.logService = logService;
            this.testInfoService = testInfoService;
        }

        [HttpGet]
        public async Task<IActionResult> GetLogFile(DateTime logDate)
        {
            // The log is fetched before the file helper is entered, and the helper then returns
            // the already-obtained stream through Task.FromResult. The file name uses the date the
            // service returns, not the requested logDate, formatted as dd.MM.yyyy.
            var (logStream, logDateTime) = await logService.GetLogAsync(logDate);
            return await AspectFileRequestAsync(() => Task.FromResult(logStream), $"{logDateTime:dd.MM.yyyy}.txt",
                controllerName
             );
        }

        [HttpGet]
        public async Task<IActionResult> GetAllCacheFiles()
        {
            return await AspectFileRequestAsync(async () =>
            {
                // Calls the same service method as GetCacheFiles, with empty strings for both the
                // taxonomy id and the entry point.
                return await logService.GetCacheFilesAsync(string.Empty, string.Empty);

            }, $"cache.zip", controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> GetCacheFiles(
            [Required] string taxonomyId,
            [Required] string entryPoint)
        {
            Logger.LogInformation($"Получание кэша {nameof(taxonomyId)}={taxonomyId}; {nameof(entryPoint)}={entryPoint};");

            return await AspectFileRequestAsync(async () =>
            {
                return await logService.GetCacheFilesAsync(taxonomyId, entryPoint);

            }, $"cache.zip", controllerName);
        }

        [Obsolete]
        [HttpGet]
        public async Task<IActionResult> GetReportFile([Required] string reportId)
        {
            return await AspectFileRequestAsync(async () =>
            {
                // The download name is "Report_" + reportId + ".zip", so a reportId of 42 yields
                // Report_42.zip.
                return await logService.GetReportFileAsync(reportId);

            }, "Report_" + reportId + ".zip", controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> Version()
        {
            // Version is synchronous, so its value is wrapped in Task.FromResult to fit the async
            // delegate the helper expects.
            return await AspectFuncRequestAsync("Version", controllerName, (state) =>
                Task.FromResult(logService.Version())
            );
        }

        [HttpGet]
        [Obsolete]
        public async Task<IActionResult> GlusterFSTest()
        {
            return await AspectFuncRequestAsync("GlusterFSTest", controllerName, (state) =>
                Task.FromResult(logService.GetBaseDir())
            );
        }

        [HttpGet]
        public async Task<IActionResult> GetMonitoringInfo()
        {
            return await AspectFuncRequestAsync("GetMonitoringInfo", controllerName, async (state) =>
            {
                // Precondition: an earlier stage of the request pipeline must store a Guid under
                // "PerformanceTrackerId". If the key is missing, unboxing null to Guid throws
                // NullReferenceException, despite the ! operator.
                var performanceId = (Guid)HttpContext.Items["PerformanceTrackerId"]!;
                // Looks up the tracker registered for this request, so that its Id can tag the
                // logged snapshot.
                PerformanceTracker performance = PerformanceTracker.GetInstanceById(performanceId);

                // The snapshot is taken once, logged together with the tracker Id, and then
                // returned unchanged as the response body.
                var info = Monitoring<object>.GetMonitoringInfo();
                await logService.LogMonitoringInfo(info, performance.Id);

                return info;
            });

        }

        [HttpGet]
        public async Task<IActionResult> GetTestInfo([Required] string reportId)
        {
            return await AspectFileRequestAsync(async () =>
            {
                // Unlike the other file endpoints, this one is served by ITestInfoService, and the
                // archive is named "Test_" + reportId + ".zip".
                return await testInfoService.GetTestInfoAsync(reportId);

            }, "Test_" + reportId + ".zip", controllerName);
        }
    }
}
