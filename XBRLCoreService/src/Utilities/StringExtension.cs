/*
 * String helpers that cut a string to a length and reshape taxonomy entry points, role URIs and
 * typed domain references into short forms.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace XBRLCoreService.Utilities
{
    /// <summary>
    /// Расширения для строки.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Обрезка строки слева.
        /// </summary>
        /// <param name="str">Строка, которую необходимо обрезать.</param>
        /// <param name="length">Длина, до которой обрезать строку.</param>
        public static string Cut(this string str, int length)
        {
            // A negative length reaches Substring and throws ArgumentOutOfRangeException.
            return str is null || str.Length < length ? str : str.Substring(0, length);
        }

        public static string NormalizeEntryPoint(this string entryPoint)
        {
            if (string.IsNullOrWhiteSpace(entryPoint))
                return entryPoint;
            entryPoint = entryPoint.Trim();
            if (entryPoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                entryPoint = entryPoint.Substring("http://".Length, entryPoint.Length - "http://".Length);
            return entryPoint.TrimStart('.', '/');
        }

        public static string ShieldingSlash(this string roleName)
        {
            if (roleName.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                roleName = roleName.Substring("http://".Length, roleName.Length - "http://".Length);
            return Regex.Replace(roleName, @"\/", "$$$");
        }

        public static string GetDomain(this string typedDomainRef)
        {
            var name = Path.GetFileName(typedDomainRef);

            var attributeIndex = name.IndexOf('#');
            var path = Path.GetFileNameWithoutExtension(name.Substring(0, attributeIndex));
            // The fragment is expected to start with the file name and one separator. Example:
            // "dom.xsd#dom_Axis" gives path "dom" and the axis from index 12, so the result is
            // "dom:Axis". A reference without '#' throws.
            var axis = name.Substring(attributeIndex + path.Length + 2, name.Length - (attributeIndex + path.Length + 2));

            return path + ":" + axis;
        }

        /// <summary>
        /// Предоставление имени без пути.
        /// </summary>
        /// <param name="roleName">Имя, из которого необходимо получить краткое имя без пути.</param>
        public static string GetShortRoleName(this string roleName)
        {
            return Path.GetFileName(roleName);
        }
    }


}
