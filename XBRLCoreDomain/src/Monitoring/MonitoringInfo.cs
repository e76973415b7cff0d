/*
 * Immutable monitoring snapshot with queue length, active and optional completed tasks, current
 * taxonomy, and process CPU, memory and GC counters.
 */
namespace XBRLCoreDomain.Monitoring;

public record MonitoringInfo(
    int TasksInQueue,
    TaskInfo[] ActiveTasks,
    CompletedTaskInfo[]? CompletedTasks,
    TaxonomyInfo? CurrentTaxonomy,
    DateTime LastUpdated,
    float CpuUsagePercent,
    long MemoryUsageBytes,
    long GCMemoryBytes,
    int Gen0Collections,
    int Gen1Collections,
    int Gen2Collections
);
