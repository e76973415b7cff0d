/*
 * Fluent builder that writes straight into the HeaderItem given to its constructor, so the
 * caller's object changes as each method runs. Every method returns the same builder so calls can
 * be chained. The implicit conversion hands back that same HeaderItem, not a copy. Parent and
 * Level both write Level, so the one called last decides its value.
 */
namespace XBRLCoreDomain.Table.Builder;

public class HeaderItemBuilder
{
    private readonly HeaderItem headerItem;

    public HeaderItemBuilder(HeaderItem headerItem)
    {
        this.headerItem = headerItem;
    }

    public HeaderItemBuilder Id(Guid id)
    {
        headerItem.Id = id.ToString();
        return this;
    }

    public HeaderItemBuilder RcCode(string rcCode)
    {
        headerItem.RcCode = rcCode;
        return this;
    }

    public HeaderItemBuilder IsOpenNode(bool isOpenNode)
    {
        headerItem.IsOpenNode = isOpenNode;
        return this;
    }

    public HeaderItemBuilder Label(string label)
    {
        headerItem.Label = label;
        return this;
    }

    public HeaderItemBuilder IsAbstract(bool isAbstract)
    {
        headerItem.IsAbstract = isAbstract;
        return this;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to that list show up in the header item.
    /// </summary>
    public HeaderItemBuilder ExpressionIds(List<string> expressionIds)
    {
        headerItem.ExpressionIds = expressionIds;
        return this;
    }

    public HeaderItemBuilder Order(int order)
    {
        headerItem.Order = order;
        return this;
    }

    public HeaderItemBuilder Level(byte level)
    {
        headerItem.Level = level;
        return this;
    }

    /// <summary>
    /// Overwrites Level with the parent's level plus one, or 0 when there is no parent; for
    /// example, a parent at level 2 gives 3.
    /// </summary>
    public HeaderItemBuilder Parent(HeaderItem? parent)
    {
        headerItem.Parent = parent;
        headerItem.Level = parent is not null
            ? (byte)(parent.Level + 1)
            : (byte)0;
        return this;
    }

    /// <summary>
    /// Adds to the existing BlockedCells collection rather than replacing it, so repeated calls
    /// accumulate entries.
    /// </summary>
    public HeaderItemBuilder BlockedCells(IEnumerable<string> blockedCells)
    {
        foreach (var blockedCell in blockedCells)
        {
            headerItem.BlockedCells.Add(blockedCell);
        }
        return this;
    }

    public static implicit operator HeaderItem(HeaderItemBuilder headerItemBuilder) =>
        headerItemBuilder.headerItem;
}
