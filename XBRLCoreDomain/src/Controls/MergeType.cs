/*
 * Ways a union control can merge: by row, by column, or forced.
 */
namespace XBRLCoreDomain.Controls;

public enum MergeType
{
    Row,
    Column,
    ForceCombine,
}
