/*
 * Helpers built around the shared taxonomy: resolving or registering namespace prefixes in the
 * namespace manager of TaxonomyReader.Taxonomy, and splitting aspect names into qualified names.
 * The file also sums directory sizes and reads the UASD version comment from the part of an XML
 * document before its root element.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Scheduler;
using XBRLTaxonomy.Utilities;

namespace XBRLCoreService.Utilities
{
    public static class Utility
    {
        private static readonly Regex UasdRegex = new Regex("^UASD\\s+version=(?<version>[\\d\\.]+)\\s+Creation\\s+date=(?<date>.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static string FindOrAddPrefix(string ns)
        {
            // LookupPrefix treats ns as a namespace URI, while LookupNamespace treats it as a
            // prefix. If ns is already a known prefix but not a known URI, it is returned
            // unchanged.
            var currentPrefix = TaxonomyReader.Taxonomy.NamsepaceManager.LookupPrefix(ns);
            var currentNamespace = TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(ns);

            if (!String.IsNullOrEmpty(currentNamespace) && String.IsNullOrEmpty(currentPrefix))
            {
                return ns;
            }

            if (String.IsNullOrEmpty(currentPrefix))
            {
                var nsArray = ns.Split(new[] { '/', '\\' });

                currentPrefix = nsArray.Length > 0 ? nsArray[nsArray.Length - 1] : "pfx";//Set default prefix
                var resultPrefix = currentPrefix;
                var counter = 0;

                while (!String.IsNullOrEmpty(TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(resultPrefix)))
                {
                    resultPrefix = $"{currentPrefix}{counter}";
                    counter++;
                }

                currentPrefix = resultPrefix;

                TaxonomyReader.Taxonomy.NamsepaceManager.AddNamespace(currentPrefix, ns);
            }

            return currentPrefix;
        }

        public static XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName item;

            if (aspectNameString.Contains(':'))
            {
                var tmp = aspectNameString.Split(':');
                var name = tmp[tmp.Length - 1];
                var ns = aspectNameString.Substring(0, aspectNameString.Length - name.Length - 1);
                item = new XmlQualifiedName(name.Trim(), ns.Trim());
            }
            else
            {
                item = new XmlQualifiedName(aspectNameString.Trim());
            }
            return item;
        }

        /// <summary>
        /// Рекурсивный расчет размера папки
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static long DirectorySize(DirectoryInfo d)
        {
            var size = 0L;

            // File sizes in all nested directories are added recursively. Exceptions from
            // unreadable directories propagate to the caller.
            foreach (var fi in d.GetFiles())
                size += fi.Length;

            foreach (var di in d.GetDirectories())
                size += DirectorySize(di);

            return size;
        }

        /// <summary>
        /// Метод чтения атамарной метки
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static UasdInfo UasdMarkReader(Stream stream)
        {
            // The stream is rewound first, so it must be seekable. XmlReader.Create leaves the
            // stream open by default, so the caller still owns it.
            stream.Position = 0;

            var settings = new XmlReaderSettings
            {
                IgnoreComments = false,
                IgnoreWhitespace = true,
                DtdProcessing = DtdProcessing.Prohibit
            };

            using var reader = XmlReader.Create(stream, settings);

            while (reader.Read())
            {
                // Only nodes before the root element are searched. Reaching the first element, or
                // the end of the input, without a matching comment returns null.
                if (reader.NodeType == XmlNodeType.Element)
                    break;

                if (reader.NodeType == XmlNodeType.Comment)
                {
                    var match = UasdRegex.Match(reader.Value.Trim());
                    if (match.Success)
                    {
                        // The regex accepts a single number such as "1", but Version.TryParse
                        // needs at least a major and a minor part, so that input raises the
                        // BadRequest error. The date is parsed with the current culture.
                        if (!Version.TryParse(match.Groups["version"].Value, out var version))
                        {
                            throw new ReportException(HttpStatusCode.BadRequest, "Некорректный формат версии UASD");
                        }

                        if (!DateTime.TryParse(match.Groups["date"].Value, out var date))
                        {
                            throw new ReportException(HttpStatusCode.BadRequest, "Некорректный формат даты UASD");
                        }

                        return new UasdInfo(reader.Value.Trim(), version, date);
                    }
                }
            }

            return null;
        }
    }
}
