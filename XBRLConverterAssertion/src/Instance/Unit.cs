using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Instance
{
    /// <summary>
    /// An xbrli:unit element. Measures holds every measure of the unit, so a divide unit lists its
    /// numerator and denominator measures together.
    /// </summary>
    public class Unit
    {
        public string Id { get; private set; }
        public XElement UnitElement { get; private set; }
        public List<XName> Measures { get; private set; }

        public Unit(XElement unitElement)
        {
            UnitElement = unitElement;
            Id = (string)unitElement.Attribute("id");
            Measures = unitElement.Descendants()
                .Where(x => x.Name.LocalName == "measure")
                .Select(x => ResolveQName(x, x.Value.Trim()))
                .ToList();
        }

        /// <summary>
        /// Resolves the measure text (e.g. "iso4217:EUR") through the prefixes in scope.
        /// </summary>
        private static XName ResolveQName(XElement element, string qname)
        {
            int colon = qname.IndexOf(':');
            XNamespace ns = colon < 0
                ? element.GetDefaultNamespace()
                : element.GetNamespaceOfPrefix(qname.Substring(0, colon)) ?? XNamespace.None;
            return ns + qname.Substring(colon + 1);
        }
    }
}
