using System;
using System.Xml;
using System.IO;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Utilities
{
    /// <summary>
    /// XmlCachingResolver adds source redirection to XmlUrlResolver:
    /// dtd, schema and linkbase references are normally references to the internet.
    /// Redirection allows the source file to be detected on the local file system;
    /// references that stay on the network or point to missing files are rejected.
    /// </summary>
    public class XmlCachingResolver : XmlUrlResolver       
    {
        /// <summary>
        /// Maps network addresses to local paths; must be set before any resolution.
        /// </summary>
        public IAddressChanger AddressChanger { get; set; }
        
        public XmlCachingResolver(IAddressChanger addressChanger)
        {
            AddressChanger = addressChanger;
        }

        public override Uri ResolveUri(Uri baseUri,
                                  string relativeUri){
            // Every resolved address passes through the changer, so relative references inside
            // local schemas are redirected too.
            return new Uri(AddressChanger.ChangeHttpAddressToLocal(base.ResolveUri(baseUri, relativeUri).AbsoluteUri));
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) 
        {
            if (absoluteUri == null) {
                throw new ArgumentNullException("absoluteUri");
            }
            absoluteUri = new Uri(AddressChanger.ChangeHttpAddressToLocal(absoluteUri.AbsoluteUri));

            // Only plain "http" is refused here; an address the changer could not map is rejected
            // instead of downloaded.
            if (absoluteUri.Scheme == "http")
            {
                Console.WriteLine("Ссылка на схему в сети: " + absoluteUri.ToString());
                throw new Exception("Ссылка на схему в сети: " + absoluteUri.ToString());
            }
            // A missing local copy fails loudly rather than falling back to the network.
            if (!File.Exists(absoluteUri.LocalPath))
            {
                Console.WriteLine("Ссылка на отсутствующий файл: " + absoluteUri.ToString());
                throw new Exception("Ссылка на отсутствующий файл: " + absoluteUri.ToString());
            }

            Console.WriteLine("Reading file: " + absoluteUri.ToString());
            var result = base.GetEntity(absoluteUri, role, ofObjectToReturn);
            
            return result;

        }
    }
}
