namespace XBRLTaxonomy.Exceptions;

/// <summary>
/// Роль не найдена или не содержит таблиц
/// </summary>
public class RoleException : Exception
{
    public RoleException(string message) : base(message) { }
}
