/*
 * Immutable record of a task's id, request parameters and enqueue time.
 */
namespace XBRLCoreDomain.Monitoring;

public record TaskInfo(
    Guid TaskId,
    string? EntryPoint,
    string? TaxonomyVersion,
    string? NeedToLoadLabels,
    DateTime EnqueuedTime);
