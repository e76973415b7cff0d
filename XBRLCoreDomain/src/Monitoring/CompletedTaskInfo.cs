/*
 * Immutable record of a finished task's identity, request parameters, timestamps, duration and
 * success flag.
 */
namespace XBRLCoreDomain.Monitoring;

public record CompletedTaskInfo(
    Guid TaskId,
    string? EntryPoint,
    string? TaxonomyVersion,
    string? LoadingRequestType,
    DateTime EnqueuedTime,
    DateTime CompletedTime,
    TimeSpan ExecutionTime,
    bool Success);
