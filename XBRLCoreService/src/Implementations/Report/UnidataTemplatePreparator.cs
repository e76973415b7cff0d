/*
 * Indexes a table's unidata templates under composite string keys built from their explicit-member
 * values. UpdateHasKey stores the header lookup and the report's open-dimension values in fields,
 * then registers each template with a period under every key that GetDescartesHashCode produces.
 * GetValues reads those fields, so UpdateHasKey must set them first.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using XBRLConverter.Assertion.Utilities;
using XBRLCoreDomain.Extensions;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Storage;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Template;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Providers;

namespace XBRLCoreService.Implementations.Report;

public class UnidataTemplatePreparator : IUnidataTemplatePreparator
{
    private Dictionary<string, HeaderItem> headers;
    /// <summary>
    /// Maps an open dimension to the values the report uses; it is null when no report is given.
    /// </summary>
    private Dictionary<string, HashSet<string>> openMembersValues;
    private readonly ILogger<UnidataTemplatePreparator> logger;

    public UnidataTemplatePreparator(ILogger<UnidataTemplatePreparator> logger)
    {
        this.logger = logger;
    }

    public void UpdateHasKey(TreeBasedTable table, XBRLCoreDomain.Report.Report report)
    {
        headers = table.ZAxies.GetAllHeaderItems().Union(table.Rows.GetAllHeaderItems())
            .Union(table.Columns.GetAllHeaderItems()).ToDictionary(x => x.Id, x => x);
        openMembersValues = report?.OpenDimensions.ToDictionary(x => x.Key, x => x.Value.Values.ToHashSet());
        foreach (var uniData in table.UniDataTemplates.Values)
        {
            if (uniData.Value.Period != null)
                foreach (var hash in GetDescartesHashCode(uniData.Value, table))
                {
                    // A key maps to a list, so several templates can share one key.
                    if (!table.UniDataTemplates.Keys.TryGetValue(hash.ToString(), out var dataKeys))
                    {
                        dataKeys = new List<string>();
                        table.UniDataTemplates.Keys.Add(hash.ToString(), dataKeys);
                    }

                    dataKeys.Add(uniData.Key);
                }
        }
    }

    private IEnumerable<StringBuilder> GetDescartesHashCode(UniDataTemplate uniData, TreeBasedTable table)
    {
        var commonHash = uniData.GetCommonHashCode();
        var previousHashes = new List<StringBuilder> { commonHash };
        // Sorting by dimension name makes the keys independent of member order. With one member of
        // 2 values and another of 3, the single common hash grows into 6 keys; a member with no
        // values leaves none.
        foreach (var member in uniData.ExplicitMembers.OrderBy(x => x.Dimension.Name))
        {
            var currentHashes = new List<StringBuilder>();
            foreach (var hash in previousHashes)
                foreach (var val in GetValues(member, table))
                {
                    var sb = new StringBuilder(hash.ToString());
                    // Adds the dimension hash and value hash as numbers, then appends the sum as
                    // text, followed by '$' as a separator.
                    sb.Append(member.Dimension.GetHashCode() + val.GetHashCode());
                    sb.Append('$');
                    currentHashes.Add(sb);
                }

            previousHashes = currentHashes;
        }

        return previousHashes;
    }

    private IEnumerable<StorageXmlQualifiedName> GetValues(Member member, TreeBasedTable table)
    {
        var header = headers[member.HeaderItemId];
        // Open node with report values for this dimension: only enum entries the report uses.
        if (header.IsOpenNode && openMembersValues != null &&
            openMembersValues.TryGetValue(member.Dimension.ToString(), out var openValues))
            return table.Enums[header.Constraint.EnumId].Where(x => openValues.Contains(x.Value))
                .Select(x => new StorageXmlQualifiedName(x.Value, table.Namespaces[x.Value.GetPrefix()]));
        // Open node without a report: every enum entry.
        if (header.IsOpenNode && openMembersValues == null)
            return table.Enums[header.Constraint.EnumId].Select(x =>
                new StorageXmlQualifiedName(x.Value, table.Namespaces[x.Value.GetPrefix()]));

        // Closed node, or a report that lacks this dimension: the member's own value.
        return Enumerable.Repeat(member.Value, 1);
    }
}
