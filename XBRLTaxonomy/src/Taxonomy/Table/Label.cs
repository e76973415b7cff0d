/*
 * Holds one label text with an optional role and source; the role defaults to an empty string,
 * which SMRuleNode treats as a label without a role.
 */
using XBRLTaxonomy.XML.xbrl_org_2014_table;
namespace XBRLTaxonomy.Taxonomy.Table;

public record Label
{
    public Label (string value, string role) : this (value)
    {
        Role = role;
    }
    public Label (string value)
    {
        Value = value;
    }
    public Label (string value, LabelSourceEnum source) : this (value)
    {
        Source = source;
    }

    public string Value { get; set; }
    public LabelSourceEnum Source { get; set; }
    public string Role { get; set; } = "";
}
