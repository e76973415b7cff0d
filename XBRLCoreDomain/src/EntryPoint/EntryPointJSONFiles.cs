/*
 * Declares two records: one pairs an optional task with an entry point name, the other names a
 * type with its report types.
 */
using System.Collections.Immutable;
using System.Text.Json;

namespace XBRLCoreDomain.EntryPoint;

internal sealed record EntryPointLoading
{
    public Task? Loading { get; set; }
    public string? EntryPointName { get; set; }
}

public sealed record NFOType
{
    public string Id { get; set; } 
    public string Name { get; set; } 
    public List<ReportType> ReportTypes { get; set; } = new();

    public NFOType(string id, string name) 
    {
        Id = id;
        Name = name;
    }
}
