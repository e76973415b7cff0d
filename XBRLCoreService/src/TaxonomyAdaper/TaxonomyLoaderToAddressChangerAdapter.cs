/*
 * Maps remote taxonomy addresses to local files using the rewriteURI entries of the taxonomy's
 * META-INF/catalog.xml, which is read once in the constructor. ChangeHttpAddressToLocal swaps a
 * matching URI prefix for its local directory and rejects any address that still starts with http.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLCoreService.TaxonomyAdaper
{
    public class TaxonomyLoaderToAddressChangerAdapter : IAddressChanger
    {
        private readonly Dictionary<string, string> metaInfoList = new Dictionary<string, string>();

        public TaxonomyLoaderToAddressChangerAdapter(string version)
        {
            SetMetaInfoList(version);
        }

        /// <summary>
        /// Заполнение мета информации, которая соответствует входной таксономии.
        /// </summary>
        /// <param name="version">Версия таксономии.</param>
        private void SetMetaInfoList(string version)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", version, "META-INF", "catalog.xml");
            // Without a catalog the map stays empty, so every http address later fails in
            // ChangeHttpAddressToLocal.
            if (File.Exists(path))
            {
                var uriList = XDocument.Load(path).Root.Elements().Where(x => x.Name.LocalName == "rewriteURI");
                foreach (var uriItem in uriList)
                {
                    // An entry that lacks either attribute, or repeats a uriStartString already
                    // added, throws inside the try and is skipped.
                    try
                    {
                        var uriPath = uriItem.Attribute("rewritePrefix").Value;
                        var directory = Path.GetDirectoryName(path);
                        // Each "../" is treated as a leading segment: the directory moves up one
                        // level and three characters are dropped. Example: a catalog in
                        // v1/META-INF with prefix "../site/" maps to v1/site/, with native
                        // separators.
                        while (uriPath.Contains("../"))
                        {
                            directory = Directory.GetParent(directory).FullName;
                            uriPath = uriPath.Substring(3, uriPath.Length - 3);
                        }

                        directory = Path.Combine(directory, uriPath).Replace('/', Path.DirectorySeparatorChar);

                        metaInfoList.Add(uriItem.Attribute("uriStartString").Value, directory);
                    }
                    catch
                    {
                    } 
                }
            }
        }

        public string ChangeHttpAddressToLocal(string httpAddress)
        {
            foreach (var pair in metaInfoList)
            {
                // The first matching prefix in dictionary order wins. An address that is not http
                // and matches nothing comes back unchanged.
                if (httpAddress.StartsWith(pair.Key))
                {
                    httpAddress = httpAddress.Replace(pair.Key, pair.Value).Replace('/', Path.DirectorySeparatorChar);
                    break;
                }
            }

            if (httpAddress.StartsWith("http"))
            {
                throw new Exception("Файл " + httpAddress + " ссылается на внешний ресурс. Таксономия не укомплектована полностью или неправильно сконфигурирована, имеются ссылки на внешние ресурсы.");
            }


            return httpAddress;
        }
    }
}
