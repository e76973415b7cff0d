/*
 * Deletes stored report directories once a day when free space on a GlusterFS mount runs low.
 * Initialize arms a one-shot timer for the next CLEANUP_TIME in Moscow time, but only if
 * CLEANUP_ENABLED is true. Each timer callback checks free space with df on the mount found by
 * FindGlusterMountPoint. If the space is below MIN_DISK_SPACE_MB or unknown, it deletes each
 * storage subdirectory whose name matches the report pattern. The callback re-arms the timer in
 * its finally block, so runs continue whether it cleaned, skipped or failed, and Dispose releases
 * the timer.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Report;

public class ReportCleanupService : IReportCleanupService, IDisposable
{
    private readonly ILogger<ReportCleanupService> _logger;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly Timer _cleanupTimer;
    private bool disposed = false;

    public ReportCleanupService(
        IServiceScopeFactory scopeFactory,
        ILogger<ReportCleanupService> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        // Created stopped: an infinite due time and period mean nothing fires until
        // ScheduleNextCleanup calls Change.
        _cleanupTimer = new Timer(CleanupCallback, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Initialize()
    {
        ScheduleNextCleanup();
    }

    private void ScheduleNextCleanup()
    {
        // bool.Parse accepts only true or false, ignoring case, and throws FormatException on
        // anything else. When cleanup is disabled the timer is not re-armed, so no further runs
        // happen.
        if (!bool.Parse(Environment.GetEnvironmentVariable("CLEANUP_ENABLED") ?? "false"))
        {
            return;
        }

        // Accepts TimeSpan text such as "02:30". An unset variable means midnight, and an
        // unparsable one also falls back to midnight with a warning.
        if (!TimeSpan.TryParse(Environment.GetEnvironmentVariable("CLEANUP_TIME") ?? "00:00", out var time))
        {
            time = TimeSpan.Zero;
            _logger.LogWarning("Неверный формат CLEANUP_TIME, используется значение по умолчанию");
        }

        var now = DateTime.Now;
        // FindSystemTimeZoneById throws TimeZoneNotFoundException if the host has no zone with
        // this id.
        TimeZoneInfo moscowZone = TimeZoneInfo.FindSystemTimeZoneById("Russian Standard Time");
        var moscowTime = TimeZoneInfo.ConvertTime(now, moscowZone);

        var scheduledTime = moscowTime.Date.Add(time);
        // If today's slot has already passed, the run moves to tomorrow. With time 02:00 and
        // Moscow time 14:00, the slot becomes tomorrow at 02:00 and dueTime is 12 hours. An equal
        // time gives a zero delay and runs at once.
        if (scheduledTime < moscowTime)
        {
            scheduledTime = scheduledTime.AddDays(1);
        }

        var dueTime = scheduledTime - moscowTime;
        // One-shot timer: the next run is armed again by the finally block of CleanupCallback.
        _cleanupTimer.Change(dueTime, Timeout.InfiniteTimeSpan);

        _logger.LogInformation($"Следующая очистка запланирована на {scheduledTime} (МСК)");
    }

    /// <summary>
    /// The method is async void, so every failure is caught and logged here rather than escaping to
    /// the timer thread.
    /// </summary>
    private async void CleanupCallback(object? state)
    {
        try
        {
            // Skipping still reaches the finally block, which schedules the next check.
            if (!ShouldRunCleanupBasedOnDiskSpace())
            {
                _logger.LogInformation("Очистка не требуется - достаточно свободного места на диске");
                return;
            }

            _logger.LogInformation("Запуск автоматического удаления отчётов Nika...");

            // Storage is resolved from a new scope, which is disposed when the callback ends.
            using var scope = _scopeFactory.CreateScope();
            var fileStorage = scope.ServiceProvider.GetService<IStorage, ReportFileStorage>();

            // Only FileStorage exposes StoragePath, so a different implementation makes the cast
            // throw, and the outer catch logs it.
            var directories = await IOProvider.IO.GetDirectoriesAsync(((FileStorage)fileStorage).StoragePath);
            int deletedReportsCount = 0;

            foreach (var directory in directories)
            {
                var directoryName = IOProvider.IO.GetDirectoryName(directory);

                if (IsNikaReport(directoryName))
                {
                    try
                    {
                        // The counter is incremented before the delete, so the logged total counts
                        // attempted deletions.
                        deletedReportsCount++;
                        await IOProvider.IO.DeleteDirectoryAsync(directory);
                        _logger.LogInformation($"Отчёт {directoryName} успешно удалён");
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged, and the remaining directories are still
                        // processed.
                        _logger.LogError(ex, $"Ошибка при удалении отчёта {directoryName}");
                    }
                }
            }

            _logger.LogInformation($"Удалено {deletedReportsCount} отчётов Nika");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка в процессе автоматического удаления отчётов");
        }
        finally
        {
            ScheduleNextCleanup();
        }
    }
    /// <summary>
    /// Returns true when cleanup should run. MIN_DISK_SPACE_MB sets the threshold in megabytes; for
    /// example, "500" gives 524288000 bytes. A missing or non-numeric value keeps the 400 MB
    /// default.
    /// </summary>
    public bool ShouldRunCleanupBasedOnDiskSpace()
    {
        // По умолчанию 400 МБ
        long minSpaceBytes = 400L * 1024 * 1024;
        var envMinSpaceMb = Environment.GetEnvironmentVariable("MIN_DISK_SPACE_MB");
        if (long.TryParse(envMinSpaceMb, out var parsedMinSpaceMb))
        {
            minSpaceBytes = parsedMinSpaceMb * 1024 * 1024;
        }

        return CheckGlusterDiskSpace(minSpaceBytes);
    }

    /// <summary>
    /// Unknown space counts as low: a missing mount point or any error returns true, so cleanup
    /// proceeds.
    /// </summary>
    private bool CheckGlusterDiskSpace(long minSpaceBytes)
    {
        try
        {
            var glusterMountPoint = FindGlusterMountPoint();
            if (string.IsNullOrEmpty(glusterMountPoint))
            {
                _logger.LogWarning("Не найдена точка монтирования GlusterFS");
                return true;
            }

            return CheckLinuxDiskSpace(glusterMountPoint, minSpaceBytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка проверки места в GlusterFS");
            return true;
        }
    }

    /// <summary>
    /// Tries three sources in order: /proc/mounts, the output of mount, and a fixed list of
    /// directories. Returns null if none of them matches or if anything throws.
    /// </summary>
    private string FindGlusterMountPoint()
    {
        string path = string.Empty;
        try
        {
            if (File.Exists("/proc/mounts"))
            {
                var mountPoint = File.ReadAllLines("/proc/mounts")
                    .FirstOrDefault(line => line.Contains("glusterfs") || line.Contains("fuse.gluster"));

                if (mountPoint != null)
                {
                    // In /proc/mounts the fields are device, mount point and type, so the second
                    // whitespace-separated field is the mount point.
                    path = mountPoint.Split()[1];
                    _logger.LogInformation("Поиск гластера. Первый способ. " + path);
                    return path;
                }
            }

            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "mount",
                RedirectStandardOutput = true,
                UseShellExecute = false
            });

            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var glusterLine = output.Split('\n')
                .FirstOrDefault(line => line.Contains("glusterfs") || line.Contains("fuse.gluster"));

            if (glusterLine != null)
            {
                // mount prints lines like "device on mountpoint type ...", so the third token is
                // the mount point.
                var parts = glusterLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                path = parts.Length >= 3 ? parts[2] : null;
                _logger.LogInformation("Поиск гластера. Второй способ. " + path);
                return path;
            }

            // Last resort: the first of these directories that exists, or null if none does.
            return new[] { "/mnt/gluster", "/var/lib/gluster", "/gluster-storage" }
                .FirstOrDefault(Directory.Exists);
        }
        catch
        {
            return null;
        }
    }

    private bool CheckLinuxDiskSpace(string path, long minSpaceBytes)
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "df",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // ArgumentList passes each argument separately, so a path with spaces needs no
            // quoting. With --output=avail and -B1, df prints a header line and then the free
            // space in bytes.
            startInfo.ArgumentList.Add("--output=avail");
            startInfo.ArgumentList.Add("-B1");
            startInfo.ArgumentList.Add(path);

            using var process = Process.Start(startInfo);

            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // lines[1] is the value under the header. For example, 300 MB free against a 400 MB
            // threshold returns true.
            if (lines.Length >= 2 && long.TryParse(lines[1], out var availableBytes))
            {
                _logger.LogInformation($"Доступно места: {availableBytes / 1024 / 1024}MB " +
                                     $"(Требуется: {minSpaceBytes / 1024 / 1024}MB)");
                return availableBytes < minSpaceBytes;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при проверке места через df");
        }

        // Unparsable output or a failed df run returns true, treating the space as low.
        return true;
    }


    private bool IsNikaReport(string id)
    {
        // Accepts only names of exactly 19 characters made of digits and underscores, for example
        // "1234567890_12345678"; other directories are left alone.
        return id.Length == 19 && id.All(c => char.IsDigit(c) || c == '_');
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls no-ops.
        if (!disposed)
        {
            if (disposing)
            {
                _cleanupTimer?.Dispose();
            }
            disposed = true;
        }
    }
}
