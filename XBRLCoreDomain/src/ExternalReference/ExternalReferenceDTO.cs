/*
 * Describes an external reference list by key, name, source, editability and columns, with
 * equality that compares columns item by item.
 */
namespace XBRLCoreDomain.ExternalReference;
public record ExternalReferenceDTO
{
    public string Key { get; set; }
    public string ExtList { get; set; }
    public string Source { get; set; }
    public bool IsEditable { get; set; }
    public IEnumerable<ColumnDTO> Columns { get; set; }
    /// <summary>
    /// The name argument is stored as ExtList.
    /// </summary>
    public ExternalReferenceDTO(string name, string key, bool isEditable, string source, IEnumerable<ColumnDTO> columns)
    {
        ExtList = name;
        Columns = columns;
        IsEditable = isEditable;
        Source = source;
        Key = key;
    }

    /// <summary>
    /// Columns are compared in order with SequenceEqual using ColumnDTO value equality, so two
    /// lists with the same columns in a different order are unequal.
    /// </summary>
    public virtual bool Equals(ExternalReferenceDTO? other)
    {
        return other != null
            && Key == other.Key
            && ExtList == other.ExtList
            && Source == other.Source
            && IsEditable == other.IsEditable
            && Columns.SequenceEqual(other.Columns);
    }

    /// <summary>
    /// The hash comes from the scalar fields and does not read Columns, so equal references keep
    /// equal hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Key, ExtList, Source, IsEditable);
}
