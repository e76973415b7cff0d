using Newtonsoft.Json;
using XBRLCoreDomain.Extensions;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Template;

namespace XBRLCoreDomain.MultiKey;

/// <summary>
/// Словарь для хранение шаблонов таблиц, последовательность членов измерений которых может быть в любом порядке. 
/// Первый уровень ключей формируется из результата GetHashCode атрибутов юнидаты, которые не могут содержать измерения. 
/// Юнидаты формируемые из одного иили разных шаблонов таблиц в одном отчёте имеют в этих атрибутах одинаковые значения.
/// Второй уровень ключей формируется из результата GetHashCode юнидаты шаблона. 
/// Для выборки данных из словаря значения хешкодов берутся из юнидаты опубликованного отчёта, такие коллекции юнидат публикуются из разных источников данных, 
/// например одиночный отчёт или отчётный пакет. По хешкоду ищется список ключей в первом словаре, для каждого из найденных ключей производится поиск во втором словаре. 
/// Найденные пары передаются на верхний уровень.
/// </summary>
public class MultiKeyDictionary
{
    /// <summary>
    /// Keys maps a composite hash string to the template keys in Values; it is never serialized, so
    /// after deserialization it starts empty and lookups find nothing until it is filled again.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, List<string>> Keys { get; } = new();

    public Dictionary<string, UniDataTemplate> Values { get; set; } = new();

    /// <summary>
    /// Выборка пар ключ-значение.
    /// </summary>
    public bool TryGetValue(UniData uniData, out List<KeyValuePair<string, UniDataTemplate>> keyValuePairs)
    {
        var code = GetHashCode(uniData);

        if (!Keys.TryGetValue(code, out var keys))
        {
            keyValuePairs = null;

            return false;
        }

        // A key listed in Keys but absent from Values is skipped rather than throwing, so a found
        // hash can still yield false.
        keyValuePairs = keys
                .Where(key => Values.ContainsKey(key))
                .Select(key => new KeyValuePair<string, UniDataTemplate>(key, Values[key])).ToList();

        return keyValuePairs.Count > 0;
    }

    private string GetHashCode(UniData uniData)
    {
        var sb = uniData.GetCommonHashCode();

        // Members are sorted by dimension name so the same set of members gives the same key in
        // any order.
        foreach (var member in uniData.ExplicitMembers.OrderBy(x => x.Dimension.Name))
        {
            sb.Append(member.GetHashCode());
            // The '$' separator keeps adjacent member hashes from running together into an
            // ambiguous string.
            sb.Append('$');
        }

        return sb.ToString();
    }
}
