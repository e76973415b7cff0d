/*
 * Identifies one reported data point by concept, period, and lists of typed and explicit dimension
 * members. It offers two hashes. GetHash is a cached 64-bit value built from the period and the
 * sorted members. GetHashCode and Equals give value identity, and StreamedDataDictionary's key
 * comparisons rely on that Equals. Both the hashes and the equality ignore the order of the member
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using XBRLCoreDomain.Extensions;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreDomain.Report;

public record UniData
{
    /// <summary>
    /// Filled on the first GetHash call and never cleared, so later changes to Period or the member
    /// lists leave GetHash unchanged.
    /// </summary>
    private ulong? _precomputedHash;
    public List<TMember> TypedMembers { get; set; } = new();
    public List<Member> ExplicitMembers { get; set; } = new();

    public UniData()
    {

    }

    /// <summary>
    /// Deep-copies the period and every member, including each explicit member's Value, and leaves
    /// the cached hash empty. A `with` expression on UniData runs this constructor, so `with`
    /// copies deeply too.
    /// </summary>
    public UniData(UniData uniData)
    {
        CellDataType = uniData.CellDataType;
        Period = uniData.Period with { };
        Concept = uniData.Concept;
        TypedMembers = uniData.TypedMembers.Select(x => x with { }).ToList();

        ExplicitMembers = uniData.ExplicitMembers.Select(x => x with { Value = x.Value with { } }).ToList();
    }

    public string Concept { get; set; }

    public CellDataType CellDataType { get; set; }

    public PeriodInstance Period { get; set; }
    
    public ulong GetHash()
    {
        if(_precomputedHash is null)
        {
            _precomputedHash = ComputeHash(this);
        }
        return _precomputedHash.Value;
    }

    private static ulong ComputeHash(UniData uniData)
    {
        var hash = new HashCode();

        // After the period type, instant periods add only Instant, and durations add only
        // StartDate and EndDate.
        hash.Add(uniData.Period.XbrlPeriodType);

        if (uniData.Period.XbrlPeriodType == XbrlPeriodType.instant)
        {
            hash.Add(uniData.Period.Instant);
        }
        else
        {
            hash.Add(uniData.Period.StartDate);
            hash.Add(uniData.Period.EndDate);
        }

        // Sorting by namespace, name and value makes the hash independent of list order: members
        // [B, A] and [A, B] add identical sequences.
        foreach (var member in uniData.ExplicitMembers.OrderBy(x => x.Dimension.Namespace)
             .ThenBy(x => x.Dimension.Name)
             .ThenBy(x => x.Value.Name))
        {
            hash.Add(member.Dimension.Namespace);
            hash.Add(member.Dimension.Name);
            hash.Add(member.Value.Name);
        }

        foreach (var member in uniData.TypedMembers.OrderBy(x => x.Dimension.Namespace)
             .ThenBy(x => x.Dimension.Name)
             .ThenBy(x => x.Domain.Name)
             .ThenBy(x => x.Value))
        {
            hash.Add(member.Dimension.Namespace);
            hash.Add(member.Dimension.Name);
            hash.Add(member.Domain.Name);
            hash.Add(member.Value);
        }

        // System.HashCode is seeded per process, so this value differs between runs. The int is
        // converted to ulong, so a negative result becomes a large value; for example, -1 becomes
        // 18446744073709551615.
        return (ulong)hash.ToHashCode();
    }

    public virtual bool Equals(UniData? other)
    {
        if (other == null)
            return false;

        // Checks Period first, then the member lists sorted by Dimension.ToString() and compared
        // pairwise with each member's own Equals, then Concept by ordinal string equality.
        // CellDataType is not compared.
        if (Period == null || Period.Equals(other.Period))
        {
            if (TypedMembers.OrderBy(x => x.Dimension.ToString())
                .SequenceEqual(other.TypedMembers.OrderBy(x => x.Dimension.ToString())))
            {
                if (ExplicitMembers.OrderBy(x => x.Dimension.ToString())
                    .SequenceEqual(other.ExplicitMembers.OrderBy(x => x.Dimension.ToString())))
                {
                    return Concept == other.Concept;
                }
            }
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Summing the member hashes keeps the result independent of list order, which matches the
        // sorted comparison in Equals. Overflow wraps around.
        int hashCode = Period.GetHashCode();

        hashCode += Concept.HashCode();

        foreach (var ttm in TypedMembers)
        {
            hashCode += ttm.GetHashCode();
        }

        foreach (var tm in ExplicitMembers)
        {
            hashCode += tm.GetHashCode();
        }

        return hashCode;
    }

    public override string ToString()
    {
        // Shows Concept followed by the typed members joined by ';'. Explicit members and the
        // period are left out.
        return this.Concept + " " + string.Join(';', this.TypedMembers.Select(x => $"{x.Dimension.Name} {x.Domain}={x.Value}"));
    }

    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("TypedMembers = ");
        // Lists are printed as their type names, because List<T> does not override ToString.
        builder.Append((object?)TypedMembers);
        builder.Append(", ExplicitMembers = ");
        builder.Append((object?)ExplicitMembers);
        builder.Append(", Concept = ");
        builder.Append((object?)Concept);
        builder.Append(", CellDataType = ");
        builder.Append(CellDataType.ToString());
        builder.Append(", Period = ");
        builder.Append((object?)Period);
        return true;
    }
}
