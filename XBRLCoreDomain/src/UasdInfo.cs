using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace XBRLCoreDomain;

/// <summary>
/// Информация о файле .uasd
/// </summary>
public sealed record UasdInfo(
    /// <summary>
    /// Сырые данные файла
    /// </summary>
    string Raw, 
    /// <summary>
    /// Семантическая версия файла
    /// </summary>
    Version Version, 
    /// <summary>
    /// Время создания файла
    /// </summary>
    DateTime CreationDate )
{
    /// <summary>
    /// Joins the raw data, version and creation time with spaces, with nothing to split them back
    /// apart.
    /// </summary>
    public override string ToString() => $"{Raw} {Version} {CreationDate}";
}
