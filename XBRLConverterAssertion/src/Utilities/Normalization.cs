/*
 * Brings XML trees into a comparable form and compares typed values. NormalizeElement rebuilds an
 * element recursively through NormalizeNode, dropping comments and processing instructions. It
 * passes attributes through NormalizeAttrs, which removes namespace declarations and xsi
 * schema-location hints and sorts the rest by namespace and local name. When havePsvi is set and
 * schema type information is attached, typed values are rewritten from their parsed form, so
 * lexically different but equal values can come out alike. IsNumeric and CompareElementValue read
 * the same schema information to decide whether and how element values compare as numbers, and
 * NormalizeElementsOrder sorts child elements in place so that their document order does not
 * matter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;


namespace XBRLConverter.Assertion.Utilities
{
    public static class Normalization
    {
        private static readonly XNamespace xsi = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Schema-location hints say where to find schemas rather than carrying content, so they
        /// are excluded from the normalized attributes.
        /// </summary>
        private static readonly XName schemaLocation = xsi + "schemaLocation";
        private static readonly XName noNamespaceSchemaLocation = xsi + "noNamespaceSchemaLocation";

        /// <summary>
        /// Returns a lazily evaluated sequence, so the filtering, sorting and conversion run only
        /// when it is enumerated, for example when a new XElement consumes it.
        /// </summary>
        internal static IEnumerable<XAttribute> NormalizeAttrs(XElement element, bool havePsvi)
        {
            return element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration && a.Name != schemaLocation && a.Name != noNamespaceSchemaLocation)
                .OrderBy(a => a.Name.NamespaceName)
                .ThenBy(a => a.Name.LocalName)
                .Select(a =>
                {
                    // Without PSVI, or for an attribute whose schema type is unknown, the original
                    // attribute is returned unchanged.
                    if (havePsvi && a.GetSchemaInfo().SchemaType != null)
                    {
                        switch (a.GetSchemaInfo().SchemaType.TypeCode)
                        {
                            case XmlTypeCode.Boolean:
                                return new XAttribute(a.Name, (bool)a);

                            case XmlTypeCode.DateTime:
                                return new XAttribute(a.Name, (DateTime)a);

                            case XmlTypeCode.Decimal:
                                // The cast parses the attribute text as an XML Schema decimal, and
                                // the number is written back as text, so the result reflects the
                                // parsed value rather than the original spelling.
                                return new XAttribute(a.Name, ((decimal)a).ToString("G0"));

                            case XmlTypeCode.Double:
                                // Values containing INF, such as INF and -INF, are kept as written
                                // instead of going through the double conversion.
                                if (!a.Value.Contains("INF"))
                                {
                                    return new XAttribute(a.Name, ((double)a).ToString("G0"));
                                }
                                else
                                {
                                    return new XAttribute(a.Name, (string)a);
                                }                                

                            case XmlTypeCode.Float:
                                return new XAttribute(a.Name, (float)a); // can't use G0 because NaN and the Infinities fail

                            case XmlTypeCode.HexBinary:
                            case XmlTypeCode.Language:
                                // Hex binary and language values are treated case-insensitively,
                                // so lowering the case makes, for example, EN and en identical.
                                return new XAttribute(a.Name, ((string)a).ToLower());
                        }
                    }
                    return a;
                });
        }

        private static XNode NormalizeNode(XNode node, bool havePsvi)
        {
            // Comments and processing instructions become null, which XElement content ignores, so
            // they vanish from the rebuilt tree; text and other nodes are passed on as they are.
            var comment = node as XComment;
            if (comment != null) 
                return null;
            var pi = node as XProcessingInstruction;
            if (pi != null) 
                return null;
            var element = node as XElement;
            if (element != null)
                return NormalizeElement(element, havePsvi);
            return node;
        }

        private static XElement NormalizeElement(XElement element, bool havePsvi)
        {
            if (havePsvi)
            {
                // This local xsi holds the element's schema info and shadows the namespace field
                // of the same name.
                var xsi = element.GetSchemaInfo();
                if (xsi.SchemaType != null)
                {
                    XElement newElement;
                    switch (xsi.SchemaType.TypeCode)
                    {
                        // numbers will not round trip properly if treated as strings, so need to canonicalize them
                        case XmlTypeCode.Boolean:
                            // For these simple types the new element holds only the normalized
                            // attributes and the converted value, and child nodes of the original
                            // are not copied.
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), (bool)element);
                            break;
                        case XmlTypeCode.DateTime:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), (DateTime)element);
                            break;
                        case XmlTypeCode.Decimal:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), (decimal)element);
                            break;
                        case XmlTypeCode.Double:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), (double)element);
                            break;
                        case XmlTypeCode.Float:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), (float)element); // can't use G0 because NaN and the Infinities fail 
                            break;
                        case XmlTypeCode.HexBinary:
                        case XmlTypeCode.Language:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), ((string)element).ToLower());
                            break;
                        // Other schema types keep their structure: each child node is normalized
                        // recursively.
                        default:
                            newElement = new XElement(element.Name, NormalizeAttrs(element, havePsvi), element.Nodes().Select(n => NormalizeNode(n, havePsvi)));
                            break;
                    }
                    return newElement;
                }
                else
                {
                    // Same recursive rebuild when schema info exists but names no type.
                    return new XElement(element.Name, NormalizeAttrs(element, havePsvi), element.Nodes().Select(n => NormalizeNode(n, havePsvi)));
                }
            }
            else return new XElement(element.Name, NormalizeAttrs(element, havePsvi), element.Nodes().Select(n => NormalizeNode(n, havePsvi)));
        }
        /// <summary>
        /// Reads the schema info that validation attaches, and the element must carry that
        /// annotation because the result is used without a null check. Boolean, date and string
        /// types return false, as do elements whose schema type is unknown.
        /// </summary>
        internal static bool IsNumeric(this XElement element)
        {
            var xsiEl = element.GetSchemaInfo();
            if (xsiEl.SchemaType != null)
            {
                XmlTypeCode t = element.GetSchemaInfo().SchemaType.TypeCode;
                switch (t)
                {
                    case XmlTypeCode.Decimal:
                    case XmlTypeCode.Float:
                    case XmlTypeCode.Double:
                    case XmlTypeCode.Integer:
                    case XmlTypeCode.NonPositiveInteger:
                    case XmlTypeCode.NegativeInteger:
                    case XmlTypeCode.Long:
                    case XmlTypeCode.Int:
                    case XmlTypeCode.Short:
                    case XmlTypeCode.NonNegativeInteger:
                    case XmlTypeCode.UnsignedLong:
                    case XmlTypeCode.UnsignedInt:
                    case XmlTypeCode.UnsignedShort:
                    case XmlTypeCode.PositiveInteger:
                        return true;
                    default:
                        return false;
                }
            }
            else
                return false;

        }
        /// <summary>
        /// The value type is taken from a alone and b is parsed the same way, so b must hold text
        /// of that type or parsing throws. For decimals, 1.50 and 1.5 compare equal. Any
        /// non-numeric type, and any element without a schema type, returns false even when the
        /// texts are identical.
        /// </summary>
        internal static bool CompareElementValue(this XElement a, XElement b)
        {
            var xsiA = a.GetSchemaInfo();
            if (xsiA.SchemaType != null)
            {
                switch (a.GetSchemaInfo().SchemaType.TypeCode)
                {
                    case XmlTypeCode.Decimal:
                        return Decimal.Parse(a.Value, CultureInfo.InvariantCulture) == Decimal.Parse(b.Value, CultureInfo.InvariantCulture);
                    case XmlTypeCode.Double:
                        // Infinite doubles are compared by their text, so INF equals INF.
                        if (!a.Value.Contains("INF"))
                        {
                            return Double.Parse(a.Value, CultureInfo.InvariantCulture) == Double.Parse(b.Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return a.Value == b.Value;
                        }
                    case XmlTypeCode.Float:
                        return float.Parse(a.Value, CultureInfo.InvariantCulture) == float.Parse(b.Value, CultureInfo.InvariantCulture);
                    // Int values are parsed with the current culture, unlike the other numeric
                    // cases, which use the invariant culture.
                    case XmlTypeCode.Int:
                        return int.Parse(a.Value) == int.Parse(b.Value);
                    case XmlTypeCode.Integer:
                    case XmlTypeCode.NonPositiveInteger:
                    case XmlTypeCode.NegativeInteger:
                    case XmlTypeCode.Long:
                    case XmlTypeCode.Short:
                    case XmlTypeCode.NonNegativeInteger:
                    case XmlTypeCode.UnsignedLong:
                    case XmlTypeCode.UnsignedInt:
                    case XmlTypeCode.UnsignedShort:
                    case XmlTypeCode.PositiveInteger:
                        // These integer types are compared by numeric value.
                        return Decimal.Parse(a.Value, CultureInfo.InvariantCulture) == Decimal.Parse(b.Value, CultureInfo.InvariantCulture);
                    default:
                        return false;
                }
            }
            else
                return false;
        }
        /// <summary>
        /// Для сравнения файлов, например, сравнения файла sbr с файлом в эталонном наборе,
        /// нужно привести файлы в одинаковый формат, в том числе, добиться одинакового порядка элементов в тегах, независимо от порядка тегов
        /// Clark notation
        /// Взято с https://stackoverflow.com/questions/11796475/how-to-sort-system-xml-linq-xelement-child-nodes
        /// </summary>
        /// <param name="node"></param>
        public static void NormalizeElementsOrder(this XElement node)
        {
            // Elements without child elements are left unchanged. Children are sorted by
            // namespace, then local name, then by their text after the first colon, so ns:Revenue
            // sorts as Revenue and a:b:c sorts as b. ReplaceNodes keeps only the sorted elements,
            // so text, comments and other non-element children of this node are removed. Each
            // child is then sorted recursively.
            if (node.Elements().Any())
            {
                node.ReplaceNodes(node.Elements().OrderBy(e => e.Name.NamespaceName).ThenBy(e => e.Name.LocalName)
                    .ThenBy(e => e.Value.Split(':').Length > 1 ? e.Value.Split(':')[1] : e.Value));
                foreach (var child in node.Elements())
                {
                    child.NormalizeElementsOrder();
                }
            }
        }
    }
    
}
