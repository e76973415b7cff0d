/*
 * Builds a string key for a UniData from hashes of its period, concept and typed members,
 * separating parts with '$'.
 */
using System.Text;
using XBRLCoreDomain.Report;

namespace XBRLCoreDomain.Extensions;

public static class UnidataExtension
{
    public static StringBuilder GetCommonHashCode(this UniData uniData)
    {
        var idHash = new StringBuilder($"{uniData.Period.GetHashCode()}{uniData.Concept.HashCode()}{'$'}");
        // Members are sorted by dimension name, so the key does not depend on their stored order.
        foreach (var i in uniData.TypedMembers.OrderBy(x => x.Dimension.Name))
        {
            // The two hashes are added into one int before appending.
            idHash.Append(i.Dimension.GetHashCode() + i.Domain.GetHashCode());
            idHash.Append('$');
        }
        return idHash;
    }
}
