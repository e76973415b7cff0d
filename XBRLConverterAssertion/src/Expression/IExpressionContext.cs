namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Контекст вычисления выражения: отдаёт XdmItem контекстного элемента
    /// </summary>
    public interface IExpressionContext : IGetXdmItem
    {
    }
}
