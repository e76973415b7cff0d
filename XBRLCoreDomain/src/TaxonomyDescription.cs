/*
 * Metadata for one taxonomy release: validity dates, comments, update time, hash and merged-forms
 * flag. Equality and hashing look only at Version, so two descriptions sharing a version are
 * equal.
 */
using System;

namespace XBRLCoreDomain;

public sealed record TaxonomyDescription
{
    public Version Version { get; set; }
    public DateTime DateBegin { get; set; }
    public DateTime DateEnd { get; set; }
    public string Comments { get; set; }
    public DateTime UpdatedTime { get; set; }
    public string TaxonomyHash { get; set; }
    public bool HasMergedForms { get; set; }

    public bool Equals(TaxonomyDescription other)
        => other != null && this.Version == other.Version;

    /// <summary>
    /// Version must be set before hashing.
    /// </summary>
    public override int GetHashCode() => Version.GetHashCode();
}
