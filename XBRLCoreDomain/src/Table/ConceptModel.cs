/*
 * Describes one concept row of a table: its section (Aspect), full name, period type, tag and
 * flags. Equality and hashing use FullName alone, so models that differ only in Aspect, Tag or
 * flags count as the same key in sets and dictionaries.
 */
using System.Text.Json.Serialization;
using XBRLCoreDomain.Period;

namespace XBRLCoreDomain.Table;

public record ConceptModel
{
    public ConceptModel() { }
    /// <summary>
    /// Chains to the main constructor with isConcept fixed to false, then adds HeaderItemId; the
    /// other constructors leave HeaderItemId null.
    /// </summary>
    public ConceptModel(string aspect, string fullName, string headerItemId, bool isAbstract, XbrlPeriodType xbrlPeriod, string tag = null) : this(aspect, fullName, isAbstract, xbrlPeriod, tag, false)
    {
        HeaderItemId = headerItemId;
    }

    public ConceptModel(string aspect, string fullName, bool isAbstract, XbrlPeriodType xbrlPeriod, string tag, bool isConcept = false)
    {
        XbrlPeriod = xbrlPeriod;
        Aspect = aspect;
        FullName = fullName;
        IsAbstract = isAbstract;
        Tag = tag;
        IsConcept = isConcept;
    }

    public bool IsConcept { get; set; }

    /// <summary>
    /// Left out of System.Text.Json output, so it comes back false after a round trip.
    /// </summary>
    [JsonIgnore]
    public bool IsAbstract { get; set; }

    public XbrlPeriodType XbrlPeriod { get; set; }

    public string Tag { get; set; }

    public string HeaderItemId { get; set; }

    public string FullName { get; set; }

    /// <summary>
    /// Раздел к которому относится
    /// </summary>
    public string Aspect { get; set; }

    public virtual bool Equals(ConceptModel other)
        => other != null && this.FullName == other.FullName;

    /// <summary>
    /// FullName must be set before hashing, since its own hash code is taken directly.
    /// </summary>
    public override int GetHashCode() => FullName.GetHashCode();
}
