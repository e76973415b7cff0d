namespace XBRLCoreDomain;

/// <summary>
/// Значение ячейки матричной выгрузки с именем внешнего справочника
/// </summary>
public record MatrixValue(string Value = null, string ExtensionListName = null);
