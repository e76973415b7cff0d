namespace XPath2Expression
{
    /// <summary>
    /// Context an expression is evaluated against; supplies the context item.
    /// </summary>
    public interface IExpressionContext : IGetXdmItem
    {
    }
}
