/*
 * Pairs a column name with its label as a value type.
 */
namespace XBRLCoreDomain.ExternalReference;
public readonly record struct ColumnDTO(string Name, string Label);
