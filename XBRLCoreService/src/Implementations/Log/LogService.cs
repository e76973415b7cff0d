/*
 * Runs as a hosted service that writes a monitoring snapshot to the logger every 15 minutes. It
 * also writes snapshots on demand and serves diagnostic data. StartAsync starts a background loop
 * on a PeriodicTimer, and StopAsync cancels and awaits it. Both that loop and LogMonitoringInfo
 * pass through one throttle, guarded by logLock and lastMonitoringLogTime, which lets a scheduled
 * snapshot through at most once per 15 minutes. The other methods build streams for callers. They
 * return a daily log file prefixed with version, startup and environment details, and zip archives
 * of cache or report folders. Those folders are resolved under the IOProvider base folder and
 * refused when their path leaves it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Reflection;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Log;
using XBRLCoreService.Scheduler;
using XBRLCoreDomain.Monitoring;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Utilities;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreDomain;

namespace XBRLCoreService.Implementations.Log
{
    public class LogService : ILogService, IHostedService, IDisposable
    {
        private readonly string logPath;
        private readonly string logExtension;
        private readonly string applicationVersion;
        /// <summary>
        /// Guards lastMonitoringLogTime, which both the timer loop and concurrent LogMonitoringInfo
        /// calls read and update.
        /// </summary>
        private readonly object logLock = new object();
        private readonly ILogger<LogService> logger;

        // Приватные поля для управления задачей периодического log
        private Task timerTask;
        /// <summary>
        /// Linked to the host's start token and cancelled in StopAsync; it is created only in
        /// StartAsync, so StopAsync and Dispose tolerate it being null.
        /// </summary>
        private CancellationTokenSource cts;
        
        // The field to store the last log timespan
        private DateTime lastMonitoringLogTime = DateTime.MinValue;

        public LogService(ILogger<LogService> logger, IServiceProvider serviceProvider)
        {
            this.logger = logger; 

            // The Log folder sits under the application base folder, not under the IOProvider base
            // folder used for cache and reports.
            logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            logExtension = ".txt";
            
            // Получение версии приложения
            applicationVersion = typeof(LogService).Assembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>()?.Version ?? "не определена";
        }
        
        #region IHostedService методы
        
        /// <summary>
        /// Запускает задачу по расписанию
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The loop task is stored and not awaited, so StartAsync returns at once and host
            // startup is not held up.
            cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timerTask = RunPeriodicLoggingAsync(cts.Token);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Останавливает задачу по расписанию
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            cts?.Cancel();
            if (timerTask != null)
            {
                // Awaiting the loop makes sure no snapshot is being written after StopAsync
                // returns; cancellation ends the loop normally, so this await does not throw.
                await timerTask;
            }
        }

        /// <summary>
        /// Выполняет периодический log информации о мониторинге
        /// </summary>
        private async Task RunPeriodicLoggingAsync(CancellationToken stoppingToken)
        {
            try
            {
                // The first tick comes 15 minutes after start, not immediately.
                using var timer = new PeriodicTimer(TimeSpan.FromMinutes(15));
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    await TryLogMonitoringInfoAsync();
                }
            }
            catch (OperationCanceledException) 
            { 
                // Задача была отменена, не требует действий
            }
            catch (Exception ex)
            {
                // Any error other than cancellation is logged once and ends the loop, so no more
                // scheduled ticks run after it.
                logger.LogError(ex, "Неустранимая ошибка при периодическом log");
            }
        }
        
        /// <summary>
        /// Асинхронно регистрирует информацию о мониторинге с отслеживанием производительности
        /// </summary>
        public async Task LogMonitoringInfo(MonitoringInfo info, Guid trackerId)
        {
            // Запускает в фоне registration, чтобы не блокировать основной поток
            await Task.Run(() => InternalLogMonitoringInfo(info, trackerId));
            // After the caller's info is written, a scheduled snapshot is also written if the
            // 15-minute window has passed; such calls consume the window that timer ticks check
            // too.
            await TryLogMonitoringInfoAsync();
        }

        /// <summary>
        /// Пытается зарегистрировать информацию о мониторинге
        /// </summary>
        private async Task TryLogMonitoringInfoAsync()
        {
            // The throttle decides first, so the monitoring snapshot is gathered only when it will
            // actually be logged.
            if (ShouldLogMonitoringInfo())
            {
                MonitoringInfo info = Monitoring<object>.GetMonitoringInfo();
                await Task.Run(() => InternalLogMonitoringInfo(info, Guid.Empty));
            }
        }
        
        /// <summary>
        /// Определяет, достаточно ли времени прошло с момента последнего log
        /// </summary>
        private bool ShouldLogMonitoringInfo()
        {
            lock (logLock)
            {
                // Логирование, если прошло 15 минут
                var currentTime = DateTime.UtcNow;
                // lastMonitoringLogTime starts at DateTime.MinValue, so the very first check
                // always passes. Checking and updating the time under one lock stops two callers
                // from both passing in the same window. For example, a check at 10:00 passes, and
                // a tick at 10:14 is skipped.
                if ((currentTime - lastMonitoringLogTime).TotalMinutes >= 15)
                {
                    lastMonitoringLogTime = currentTime;
                    return true;
                }
                
                return false;
            }
        }
        
        /// <summary>
        /// Внутренний метод для выполнения фактического log с транзакционным record
        /// </summary>
        /// <param name="info">Информация о мониторинге</param>
        /// <param name="trackerId">ID трекера (Guid.Empty для запланированных записей)</param>
        private void InternalLogMonitoringInfo(MonitoringInfo info, Guid trackerId)
        {
            // All errors are caught and logged here, so the Task.Run wrappers in the callers never
            // fault because of a logging failure.
            try
            {
                // Для запланированных записей (без tracker) используется фиксированное сообщение
                string stateInfo = trackerId != Guid.Empty 
                    ? PerformanceTracker.GetInstanceById(trackerId)?.State?.Print() ?? "Нет информации о состоянии" 
                    : "Журнал регистрации по расписанию (без отслеживания)";
    
                    // Подготовка транзакционного (атомарного) сообщения для журнала
                    string formattedInfo = PrepareMonitoringLogMessage(info, trackerId, stateInfo);
                    
                    logger.LogInformation(formattedInfo);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка при регистрации информации мониторинга");
            }
        }
        
        /// <summary>
        /// Подготавливает отформатированное сообщение журнала для информации мониторинга
        /// </summary>
        /// <param name="info">Информация о мониторинге</param>
        /// <param name="trackerId">ID трекера</param>
        /// <param name="stateInfo">Информация о состоянии</param>
        /// <returns>Отформатированное сообщение журнала</returns>
        public string PrepareMonitoringLogMessage(MonitoringInfo info, Guid trackerId = default, string? stateInfo = null)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"=== Информация о Monitoring [{DateTime.Now:yyyy-MM-dd HH:mm:ss}] ===");
            
            // stateInfo is printed only with a tracker id; with Guid.Empty a fixed scheduled-entry
            // line is written instead.
            if (trackerId != Guid.Empty)
            {
                sb.AppendLine($"Трекер ID: {trackerId}");
                sb.AppendLine($"State Info: {stateInfo ?? "Нет информации о состоянии"}");
            }
            else
            {
                sb.AppendLine("Запланированная запись в журнале");
            }
            
            sb.AppendLine($"Текущая таксономия: {info.CurrentTaxonomy?.Version} - {info.CurrentTaxonomy?.EntryPoint}");
            sb.AppendLine($"Задачи в очереди: {info.TasksInQueue}");
            sb.AppendLine($"CPU Использование: {info.CpuUsagePercent:F2}%");
            sb.AppendLine($"Использование memory: {FormatBytes(info.MemoryUsageBytes)}");
            sb.AppendLine($"GC Memory: {FormatBytes(info.GCMemoryBytes)}");
            sb.AppendLine($"GC Collections - Gen0: {info.Gen0Collections}, Gen1: {info.Gen1Collections}, Gen2: {info.Gen2Collections}");
            
            sb.AppendLine($"Активные задачи ({info.ActiveTasks.Length}):");
            foreach (var task in info.ActiveTasks)
            {
                sb.AppendLine($" - {task.TaskId}: {task.NeedToLoadLabels} для {task.TaxonomyVersion} ({task.EntryPoint}), поставленный в очередь {task.EnqueuedTime:HH:mm:ss}");
            }
            
            // Keeps tasks whose CompletedTime is within one hour of UtcNow, newest first; the
            // header timestamp above uses local time instead.
            var recentCompletedTasks = info.CompletedTasks
                .Where(t => t.CompletedTime >= DateTime.UtcNow.AddHours(-1)) // Последний час
                .OrderByDescending(t => t.CompletedTime)
                .ToList();
            
            sb.AppendLine($"Недавно выполненные задачи ({recentCompletedTasks.Count}):");
            // Only the five newest are listed, while the count above and the average and success
            // rate below cover every task from that hour.
            foreach (var task in recentCompletedTasks.Take(5)) // Первые 5
            {
                sb.AppendLine($" - {task.TaskId}: {task.LoadingRequestType} для {task.TaxonomyVersion} ({task.EntryPoint}), " +
                             $"выполненный в {task.ExecutionTime.TotalMilliseconds}ms, {(task.Success ? "success" : "failed")}");
            }
            
            // This guard keeps Average and the division away from an empty list, which would throw
            // or divide by zero. For example, 8 tasks with 6 successes give a success rate of
            // 75.00%.
            if (recentCompletedTasks.Any())
            {
                var avgExecutionTime = recentCompletedTasks.Average(t => t.ExecutionTime.TotalMilliseconds);
                var successRate = (double)recentCompletedTasks.Count(t => t.Success) / recentCompletedTasks.Count * 100;
                sb.AppendLine($"Среднее время выполнения: {avgExecutionTime:F2}ms, Показатель успеха: {successRate:F2}%");
            }
            
            sb.AppendLine();
            
            return sb.ToString();
        }

        /// <summary>
        /// Форматирует байты во в чтаемый формат (KB, MB, GB)
        /// </summary>
        private string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB" };
            int i = 0;
            double value = bytes;

            // Divides by 1024 until the value drops below 1024 or the GB unit is reached. For
            // example, 1572864 becomes 1536 KB and then "1.5 MB". Anything beyond GB stays in GB,
            // and negative values stay in B.
            while (value >= 1024 && i < suffix.Length - 1)
            {
                value /= 1024;
                i++;
            }

            // The "0.##" format keeps up to two decimals and drops trailing zeros, so 1024 bytes
            // prints as "1 KB".
            return $"{value:0.##} {suffix[i]}";
        }
        #endregion
        
        
        /// <summary>
        /// DateTime.MinValue stands for today. The log file name is the date in dd.MM.yyyy form
        /// plus .txt inside the Log folder. The resolved date is returned with the stream.
        /// </summary>
        public async Task<(Stream stream, DateTime logDt)> GetLogAsync(DateTime dt)
        {
            // Используется текущая дата, если дата не определена
            dt = dt == DateTime.MinValue ? DateTime.Now : dt;
            
            // Подготовка пути к файлу
            string logFilePath = Path.Combine(logPath, dt.ToString("dd.MM.yyyy") + logExtension);
            
            if (!Directory.Exists(logPath))
            {
                throw new LogException(HttpStatusCode.NotFound, $"Не найдена папка Log: {logPath}");
            }

            if (!File.Exists(logFilePath))
            {
                throw new LogException(HttpStatusCode.NotFound, $"Не найден файл лога за: {dt:dd.MM.yyyy}");
            }

            // Создание стрима с версией и переменными для record
            MemoryStream logStream = new();
            // The header is rebuilt on every call, so environment variables and the process chain
            // reflect the moment of the request.
            string headerInfo = "Версия Ядра: " + applicationVersion + Environment.NewLine + 
                              PrepareStartupInfo() + PrepareEnvironmentVariables();
            byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(headerInfo);
            await logStream.WriteAsync(headerBytes);
            
            // Копирование содержимого существующего файла лога
            using (FileStream fileStream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                // The header and the file contents are copied into memory, so the file is closed
                // before the caller reads the result.
                await fileStream.CopyToAsync(logStream);
            }
            
            // Rewinding lets the caller read from the header onward; the caller owns and disposes
            // the returned MemoryStream.
            logStream.Position = 0;
            return (logStream, dt);
        }
        
        public async Task<Stream> GetCacheFilesAsync(string taxonomyId, string entryPoint)
        {
            return await GetFilesAsync(taxonomyId, entryPoint, "Cache");
        }

        public async Task<Stream> GetReportFilesAsync(string taxonomyId, string entryPoint)
        {
            return await GetFilesAsync(taxonomyId, entryPoint, "reports");
        }
        
        private async Task<Stream> GetFilesAsync(string taxonomyId, string entryPoint, string directoryName)
        {
            // The folder is base/directoryName/taxonomyId/entryPoint, with entryPoint first passed
            // through ShieldingSlash.
            string cacheDirectoryPath = IOProvider.IO.Combine(
                IOProvider.IO.BaseDirectory, 
                directoryName, 
                taxonomyId, 
                entryPoint.ShieldingSlash()
            );
            
            // Paths whose full form leaves the base folder, e.g. through "..", are reported as not
            // found, the same as folders that do not exist.
            // Empty ids (GetAllCacheFiles) name the root folder itself, which is allowed here.
            if (!IsInsideDirectory(IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, directoryName), cacheDirectoryPath, allowBase: true)
                || !await IOProvider.IO.DirectoryExistsAsync(cacheDirectoryPath))
            {
                throw new LogException(HttpStatusCode.NotFound, $"Не найдена папка с кэшем: {cacheDirectoryPath}");
            }
            
            // The archive stream from ArchiveHelper.CreateArchiveAsync is returned to the caller
            // as is.
            return await ArchiveHelper.CreateArchiveAsync(cacheDirectoryPath);
        }

        public async Task<Stream> GetReportFileAsync(string reportId)
        {
            // Подготовка пути к папке отчета
            string reportsRootPath = Path.Combine(IOProvider.IO.BaseDirectory, "reports");
            // Because Path.Combine drops reportsRootPath when reportId is rooted, an absolute
            // reportId is rejected by the containment check unless it points inside the reports
            // folder.
            string reportDirectoryPath = Path.Combine(reportsRootPath, reportId);
            
            // Проверка, что папка отчета существует
            if (!IsInsideDirectory(reportsRootPath, reportDirectoryPath)
                || !await IOProvider.IO.DirectoryExistsAsync(reportDirectoryPath))
            {
                throw new LogException(
                    HttpStatusCode.NotFound, 
                    $"Не найден отчет по адресу: {reportDirectoryPath}. Проверьте, существует ли отчет и правильность идентификатора отчета: {reportId}.");
            }
            
            // Создает zip-архив папки отчета
            return await ArchiveHelper.CreateArchiveAsync(reportDirectoryPath);
        }
        
        /// <summary>
        /// Both paths are made absolute first, so "/app/reports/../Log" becomes "/app/Log" and
        /// fails against the base "/app/reports/". The comparison is ordinal and therefore
        /// case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path, bool allowBase = false)
        {
            // The trailing separator stops a sibling such as "reports2" matching "reports" by
            // prefix. The base folder itself fails unless allowBase is set.
            string fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            if (allowBase && Path.TrimEndingDirectorySeparator(fullPath) + Path.DirectorySeparatorChar == fullBase)
                return true;
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }
        
        public string Version()
        {
            // Returns whatever string AssemblyLinker.GetLinkerTime produces for the executing
            // assembly.
            return AssemblyLinker.GetLinkerTime(System.Reflection.Assembly.GetExecutingAssembly());
        }
        
        public string GetBaseDir()
        {
            // The size comes from Utility.DirectorySize over the IOProvider base folder and is
            // printed as returned.
            return $"BaseDirectory: {IOProvider.IO.BaseDirectory} size={Utility.DirectorySize(new DirectoryInfo(IOProvider.IO.BaseDirectory))}";
        }
        
        // Список переменных окружения для log
        private static readonly string[] openShiftEnvironmentVariables = new[] 
        {
            "SERVER_PORT", "PPOD_DOMAIN", "ROUTE_TIMEOUT", "BASE_DIRECTORY",
            "ZONE_TYPE", "ENVIRONMENT_TYPE", "RECONNECT_DELAY", "SIZE_LIMIT_CANCEL",
            "SPLUNK_HOST", "SPLUNK_PORT", "SERVER_MAX_FILE_SIZE", "SERVER_MAX_REQUEST_SIZE",
            "VOLUME_NAME", "VOLUME_CLAIM_NAME", "REPOSITORY_TYPE", "CLEANUP_ENABLED",
            "CLEANUP_TIME", "MIN_DISK_SPACE_MB"
        };
        
        /// <summary>
        /// Извлекает переменные окружения для record
        /// </summary>
        private static string PrepareEnvironmentVariables()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("=== Переменные окружения ===");
            
            // Each name in the fixed list is printed in order; unset variables get a placeholder
            // rather than being skipped.
            foreach (var variable in openShiftEnvironmentVariables)
            {
                var value = Environment.GetEnvironmentVariable(variable);
                sb.AppendLine($"{variable}: {value ?? "<не задана>"}");
            }
            
            sb.AppendLine();
            return sb.ToString();
        }
        
        /// <summary>
        /// Извлекает информацию о системе и цепочке процессов для record
        /// </summary>
        private static string PrepareStartupInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("=== Информация о запуске ===");
            sb.AppendLine($"ОС: {System.Runtime.InteropServices.RuntimeInformation.OSDescription}");
            sb.AppendLine($"Цепочка процессов: {GetProcessChain()}");
            sb.AppendLine();
            
            return sb.ToString();
        }

        private static string GetProcessChain()
        {
            // Parent ids are read from /proc, which exists only on Linux.
            if (!OperatingSystem.IsLinux())
                return "недоступно для текущей ОС";

            try
            {
                var processNames = new List<string>();
                var visitedProcessIds = new HashSet<int>();
                var currentProcessId = Environment.ProcessId;

                // visitedProcessIds stops the walk if a parent id repeats, so a cycle cannot loop
                // forever.
                while (currentProcessId > 0 && visitedProcessIds.Add(currentProcessId))
                {
                    string processName;
                    try
                    {
                        using var process = System.Diagnostics.Process.GetProcessById(currentProcessId);
                        processName = process.ProcessName;
                    }
                    catch
                    {
                        // A process that has exited or cannot be read gets a placeholder name, and
                        // the walk still goes on to its parent.
                        processName = "не определен";
                    }

                    processNames.Add(processName ?? "");

                    var parentProcessId = GetParentProcessId(currentProcessId);
                    // The walk ends at an id of zero or below, including the zero returned when
                    // /proc data is missing, or at a process that names itself as parent.
                    if (parentProcessId <= 0 || parentProcessId == currentProcessId)
                        break;

                    currentProcessId = parentProcessId;
                }

                // The walk collects this process first, so reversing prints the chain from the
                // outermost ancestor down to this process.
                processNames.Reverse();
                return string.Join(" -> ", processNames);
            }
            catch
            {
                return "не определена";
            }
        }

        private static int GetParentProcessId(int processId)
        {
            var statusFilePath = $"/proc/{processId}/status";
            if (!File.Exists(statusFilePath))
                return 0;

            // Reads the status file line by line and stops at the first "PPid:" line. For example,
            // "PPid:\t1" yields 1. A missing line or an unparsable number gives 0.
            var parentProcessLine = File.ReadLines(statusFilePath)
                .FirstOrDefault(line => line.StartsWith("PPid:", StringComparison.Ordinal));

            if (parentProcessLine is null)
                return 0;

            return int.TryParse(parentProcessLine["PPid:".Length..].Trim(), out var parentProcessId)
                ? parentProcessId
                : 0;
        }

        /// <summary>
        /// Очистка частных (приватных) ресурсов
        /// </summary>
        public void Dispose()
        {
            // Only the token source is disposed; the loop is stopped by StopAsync, not here.
            cts?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
