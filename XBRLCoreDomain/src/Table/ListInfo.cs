/*
 * Defines a header tree node, its equality rules and a lighter transfer shape. HeaderItem links to
 * its children through Children and back to its parent through Parent, and it carries concepts,
 * period expressions and per-cell state. Its Equals compares whole subtrees, because
 * Children.SequenceEqual calls Equals on each child in order. HeaderItemUtDto repeats the
 * serializable part of the node and nests children of its own type.
 */
using XBRLCoreDomain.Comparers;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table.Builder;

namespace XBRLCoreDomain.Table
{
    public record HeaderItem
    {
        public string Id { get; set; }

        /// <summary>
        /// Both serializers skip this back-link, so a child never writes its parent again while the
        /// parent is writing Children.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public HeaderItem Parent { get; set; }

        /// <summary>
        /// Only Newtonsoft skips this; System.Text.Json still writes ParentId.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string? ParentId { get; set; }

        /// <summary>
        /// System.Text.Json leaves RcCode out when it is null, and Newtonsoft always writes it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? RcCode { get; set; }

        public string? FactName { get; set; }

        public HashSet<string> ReestrLinkId { get; set; } = new HashSet<string>();

        public bool IsOpenNode { get; set; }
        public string? Label { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public List<PeriodExpressions> PeriodExpressions { get; set; } = new List<PeriodExpressions>();

        [System.Text.Json.Serialization.JsonIgnore]
        public List<string> ExpressionIds { get; set; } = new List<string>();
        public bool IsAbstract { get; set; }

        [JsonPropertyOrder(1)]
        public List<HeaderItem> Children { get; set; } = new List<HeaderItem>();
        public Constraint? Constraint { get; set; }

        /// <summary>
        /// Returns the first non-abstract entry of a HashSet, whose enumeration order is not
        /// defined, so with several non-abstract concepts the choice may vary; null when none
        /// exist.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public ConceptModel Concept => Concepts.FirstOrDefault(x => !x.IsAbstract);

        [System.Text.Json.Serialization.JsonIgnore]
        public HashSet<ConceptModel> Concepts { get; set; } = new HashSet<ConceptModel>();
        [System.Text.Json.Serialization.JsonIgnore]
        public int Order { get; set; }

        public byte Level { get; set; }

        public Dictionary<string, HashSet<string>> DisabledCells { get; set; } = new Dictionary<string, HashSet<string>>();

        public List<HintItem> HeaderHint { get; set; } = new List<HintItem>();

        [System.Text.Json.Serialization.JsonIgnore]
        public List<string> CellsHint { get; set; } = new List<string>();

        [System.Text.Json.Serialization.JsonIgnore]
        public List<string> CellsStatus { get; set; } = new List<string>();
        public string? ExternalReference { get; set; }

        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public HashSet<string> BlockedCells { get; set; } = new HashSet<string>();

        /// <summary>
        /// Each access creates a new builder over a fresh item, so two reads never share one
        /// instance.
        /// </summary>
        public static HeaderItemBuilder Build => new HeaderItemBuilder(new HeaderItem());

        public HeaderItem()
        {

        }

        public HeaderItem(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Id, FactName, Level, Label (in some cases), Parent, Concepts and ReestrLinkId do not
        /// count. ExpressionIds matter only by emptiness: items with ["a"] and ["b"] are equal even
        /// with different labels, while two items with no ids must have the same Label.
        /// </summary>
        public virtual bool Equals(HeaderItem? other)
        {
            if (other is null)
            {
                return false;
            }
            return RcCode == other.RcCode
                && IsOpenNode == other.IsOpenNode
                && IsAbstract == other.IsAbstract
                && Children.SequenceEqual(other.Children)
                && Order == other.Order
                && DictionaryComparer.DictionaryStringHashSetEquals(DisabledCells, other.DisabledCells)
                && (Constraint?.Equals(other.Constraint) ?? other.Constraint == null)
                && (ExternalReference?.Equals(other.ExternalReference) ?? other.ExternalReference == null)
                && (ExpressionIds.Count > 0
                    ? other.ExpressionIds.Count > 0
                    : other.ExpressionIds.Count == 0 && Label == other.Label);
        }

        /// <summary>
        /// Hashes the counts of Children and DisabledCells, not their contents. Equal items always
        /// have equal counts, so this agrees with Equals, but items that differ only inside those
        /// collections share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(RcCode);
            hashCode.Add(IsOpenNode);
            hashCode.Add(IsAbstract);
            hashCode.Add(Children.Count);
            hashCode.Add(Order);
            hashCode.Add(DisabledCells.Count);
            hashCode.Add(Constraint?.GetHashCode() ?? 0);
            hashCode.Add(ExternalReference?.GetHashCode() ?? 0);
            // Label is hashed only for items without ExpressionIds, matching Equals.
            hashCode.Add(ExpressionIds.Count > 0 ? null : Label);
            return hashCode.ToHashCode();
        }

        public override string ToString()
        {
            // Falls back to Id when there is no Label.
            return Label ?? Id;
        }
    }

    /// <summary>
    /// Differs from HeaderItem in having no Parent, concepts or cell-state lists, and its period
    /// expressions are DTOs, so a tree of these has no back-links.
    /// </summary>
    public record HeaderItemUtDto
    {
        public string Id { get; set; }
        public string? RcCode { get; set; }
        public string? FactName { get; set; }
        public bool IsOpenNode { get; set; }
        public string? Label { get; set; }
        public IEnumerable<XBRLCoreDomain.Report.Period.PeriodExpressionsUtDto>? PeriodExpressions { get; set; }
        public bool IsAbstract { get; set; }
        public Constraint? Constraint { get; set; }
        public byte Level { get; set; }
        public Dictionary<string, HashSet<string>> DisabledCells { get; set; } = new Dictionary<string, HashSet<string>>();

        public List<HeaderItemUtDto> Children { get; set; } = new List<HeaderItemUtDto>();

        public HeaderItemUtDto()
        {

        }

        public HeaderItemUtDto(string id)
        {
            Id = id;
        }
    }
}
