/*
 * Holds a role name, an optional open row id and column ids, starting with an empty list.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace XBRLCoreDomain.Controls;

public record RoleHeaders
{
    public string? OpenRowId { get; set; }

    public string RoleName { get; set; }


    public List<string> ColumnIds { get; set; }

    public RoleHeaders()
    {
        ColumnIds = new List<string>();
    }
}
