using System;
using System.Linq;

namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Builds readable names for generic types.
    /// </summary>
    public static class TypeExtension
    {
        /// <summary>
        /// Расширение для типа, которое формирует полное имя.
        /// </summary>
        /// <param name="type"></param>
        public static string GetFormattedFullName(this Type type)
        {
            // For example, Dictionary<string,List<int>> becomes "Dictionary(String,List(Int32))".
            // Type.Name has no namespace.
            return type.IsGenericType
                ? $"{type.Name.Substring(0, type.Name.IndexOf("`"))}({string.Join(",", type.GetGenericArguments().Select(GetFormattedFullName))})"
                : $"{type.Name}";
        }
    }
}
