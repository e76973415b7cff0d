/*
 * A section of the report, held as a name plus an optional label; a bare string converts
 * implicitly into a Role with only the name set and Label left null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace XBRLCoreDomain;

public record struct Role : IEquatable<Role>
{
    public string Label { get; set; }
    public string Name { get; set; }

    public Role(string name)
    {
        Label = null;
        Name = name;
    }

    public Role(string label, string role)
    {
        Label = label;
        Name = role;
    }

    public static implicit operator Role(string name)
    {
        return new Role(name);
    }

    /// <summary>
    /// A null Label prints as empty text after the Russian "description" caption.
    /// </summary>
    public override string ToString() => $"Название раздела: {Name}, описание раздела: {Label}";
}
