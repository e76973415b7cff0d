/*
 * Holds a cell's raw value text together with an optional unit id, decimals and precision, all
 * kept as strings.
 */
using System.Text.Json.Serialization;

namespace XBRLCoreDomain.Table.CellItem;

public record CellValue
{
    public CellValue()
    {
    }

    public CellValue(string value)
    {
        Value = value;
    }

    /// <summary>
    /// Chains to the single-value constructor, then fills in the numeric attributes.
    /// </summary>
    public CellValue(string value, string unitId, string @decimal, string precision) : this(value)
    {
        UnitId = unitId;
        Decimal = @decimal;
        Precision = precision;
    }

    public string Value { get; set; }
    public string UnitId { get; set; }
    public string Decimal { get; set; }
    public string Precision { get; set; }

    /// <summary>
    ///     <inheritdoc />
    /// </summary>
    public override string ToString()
    {
        // Returns only Value, so unit and precision are not shown and a null Value yields null.
        return Value;
    }
}
