using Newtonsoft.Json;
using System.Xml;
using XBRLCoreDomain.Storage;

namespace XBRLCoreDomain.Report;

/// <summary>
///     Объект для хранения информации о оси и членах ос.
/// </summary>
public record Member
{
    public Member()
    {
    }

    /// <summary>
    /// Both qualified names are built with their labels, which equality and hashing then ignore.
    /// </summary>
    public Member(string dimension, string dimNmsp, string value, string valNmsp, string headerItemId, string valueLabel, string dimensionLabel)
    {
        HeaderItemId = headerItemId;
        Value = new StorageXmlQualifiedName(new XmlQualifiedName(value, valNmsp), valueLabel);
        Dimension = new StorageXmlQualifiedName(new XmlQualifiedName(dimension, dimNmsp), dimensionLabel);
    }

    /// <summary>
    ///     Ид строки к которой относится данный Member
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string HeaderItemId { get; set; }

    /// <summary>
    ///     Ось
    /// </summary>
    public StorageXmlQualifiedName Dimension { get; set; }

    /// <summary>
    ///     Член оси
    /// </summary>
    public StorageXmlQualifiedName Value { get; set; }

    /// <summary>
    /// Equality looks only at Dimension, so two members on the same axis with different Values are
    /// equal.
    /// </summary>
    public virtual bool Equals(Member? other)
    {
        return other != null && Dimension == other.Dimension;
    }

    /// <summary>
    /// Value is included here though not in Equals; a null Value lifts the sum to null and the hash
    /// falls back to 0. A null Dimension throws.
    /// </summary>
    public override int GetHashCode()
    {
        return (Dimension.GetHashCode() + Value?.GetHashCode()) ?? 0;
    }

    /// <summary>
    ///     <inheritdoc />
    /// </summary>
    public override string ToString()
    {
        // Throws if Dimension or Value is null.
        return $"Dimension={Dimension.Name};Value={Value.Name}";
    }
}
