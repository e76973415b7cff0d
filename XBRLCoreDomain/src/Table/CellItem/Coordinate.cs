/*
 * An axis expression id with an optional value, which Child can link into a chain of nested
 * coordinates.
 */
using System.Text.Json.Serialization;

namespace XBRLCoreDomain.Table.CellItem;

public record Coordinate
{
    public Coordinate()
    {
    }

    public Coordinate(string id)
    {
        Id = id;
    }

    public Coordinate(string id, string value) : this(id)
    {
        Value = value;
    }

    /// <summary>
    ///     Строка-идентификатор выражения по оси
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    ///     Значение выражения по оси
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Value { get; set; }

    /// <summary>
    /// Each coordinate points to at most one nested coordinate; a null Child ends the chain and,
    /// like a null Value, is left out of System.Text.Json output.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Coordinate Child { get; set; }
}
