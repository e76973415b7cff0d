using Newtonsoft.Json;

namespace XBRLCoreService.Helpers;

/// <summary>
/// JSON-представление объекта для журнала
/// </summary>
public static class JsonExtension
{
    public static string ToJson<T>(this T obj) => JsonConvert.SerializeObject(obj);
}
