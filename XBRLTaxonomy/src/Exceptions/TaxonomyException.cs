namespace XBRLTaxonomy.Exceptions;

/// <summary>
/// Ошибка структуры таксономии
/// </summary>
public class TaxonomyException : Exception
{
    public TaxonomyException(string message) : base(message) { }
}
