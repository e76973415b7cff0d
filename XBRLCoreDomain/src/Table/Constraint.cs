/*
 * Holds the input rules for a table cell: native type, enum id, extension list name, input type
 * and a restrictions map. Only NativeType, EnumId and ExtensionListName decide equality and
 * hashing, so two constraints differing in Position, InputType or Restrictions compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace  XBRLCoreDomain.Table;

public record Constraint
{
    /// <summary>
    /// Hidden from both JSON serializers, yet still part of Equals, so a deserialized copy can
    /// differ from its source.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string NativeType { get; set; }

    /// <summary>
    /// Only Newtonsoft drops this when null; System.Text.Json still writes it.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Position { get; set; }

    public string EnumId { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string ExtensionListName { get; set; }

    /// <summary>
    /// Both serializers write the enum member name rather than its number.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public CellItem.CellType InputType { get; set; }
    /// <summary>
    /// Starts empty so entries can be added without a null check.
    /// </summary>
    public Dictionary<string, string> Restrictions { get; set; } = new();

    public virtual bool Equals(Constraint other)
    {
        if (other == null)
            return false;

        return this.NativeType == other.NativeType
            && this.EnumId == other.EnumId
            && this.ExtensionListName == other.ExtensionListName;
    }

    public override int GetHashCode() =>
         HashCode.Combine(NativeType, EnumId, ExtensionListName);
}
