/*
 * Samples process CPU, memory and garbage-collector counters; CPU usage covers only the interval
 * since the previous GetMetrics call or construction, so each call resets the baseline.
 */
using System.Diagnostics;

namespace XBRLCoreDomain.Monitoring;

public class SystemMetrics
{
    private readonly Process currentProcess;
    /// <summary>
    /// Baseline pair for the CPU delta, replaced together after each sample.
    /// </summary>
    private DateTime lastUpdateTime;
    private TimeSpan lastTotalProcessorTime;
    public SystemMetrics()
    {
        currentProcess = Process.GetCurrentProcess();
        lastTotalProcessorTime = currentProcess.TotalProcessorTime;
        lastUpdateTime = DateTime.UtcNow;
    }
    public (float CpuUsagePercent, long MemoryUsageBytes, long GCMemoryBytes, int Gen0, int Gen1, int Gen2) GetMetrics()
    {
        // Refresh discards cached process data so TotalProcessorTime and WorkingSet64 are current.
        currentProcess.Refresh();
        var newTotalProcessorTime = currentProcess.TotalProcessorTime;
        var newUpdateTime = DateTime.UtcNow;

        var cpuUsagePercent = CalculateCpuUsage(newTotalProcessorTime, newUpdateTime);

        lastTotalProcessorTime = newTotalProcessorTime;
        lastUpdateTime = newUpdateTime;

        return (
            cpuUsagePercent,
            currentProcess.WorkingSet64,
            GC.GetTotalMemory(false),
            GC.CollectionCount(0),
            GC.CollectionCount(1),
            GC.CollectionCount(2)
        );
    }

    /// <summary>
    /// Processor-time delta over wall-clock delta, divided by core count, gives percent of
    /// whole-machine capacity; e.g. 200 ms CPU over 1000 ms on 4 cores yields 5.
    /// </summary>
    private float CalculateCpuUsage(TimeSpan newTotalProcessorTime, DateTime newUpdateTime)
    {
        return (float)((newTotalProcessorTime.TotalMilliseconds - lastTotalProcessorTime.TotalMilliseconds) /
                      (newUpdateTime - lastUpdateTime).TotalMilliseconds / Environment.ProcessorCount * 100.0);
    }
}
