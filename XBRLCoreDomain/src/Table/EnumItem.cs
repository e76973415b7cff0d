/*
 * One entry of an enumerated value list: stored value, display label, technical label and sort
 * position, each set only at creation.
 */
namespace XBRLCoreDomain.Table;

public record struct EnumItem
{
    public EnumItem(string value, string label, string techLabel, int order)
    {
        Value = value;
        Label = label;
        TechnicalLabel = techLabel;
        Order = order;
    }

    public string Value { get; init; }
    public string Label { get; init; }
    public string TechnicalLabel { get; init; }
    public int Order { get; init; }
}
