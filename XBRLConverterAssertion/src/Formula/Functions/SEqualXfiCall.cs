/*
 * Compares two sequences item by item for structural equality. Call returns false when the lengths
 * differ and otherwise defers to EqualXdmValues, which stops at the first pair that SEqual
 * rejects. Atomic items compare through their unwrapped values. Element items are compared by
 * reparsing their outer XML and comparing the resulting trees with XNode.DeepEquals.
 */
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;
using XPathParser.Hej.om;

namespace XBRLConverter.Assertion.Formula.Functions;

public class SEqualXfiCall : ExtensionFunctionCall
{
    public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
    {
        if (arguments.Any())
        {
            var x = arguments[0];
            var y = arguments[1];
            // Two empty sequences pass this check and the loop below does nothing, so they are
            // equal; (1, 2) against (1) gives false here.
            if (x.Count != y.Count)
            {
                return new XdmAtomicValue(false);
            }

            if (!EqualXdmValues(x, y))
            {
                return new XdmAtomicValue(false);
            }

            return new XdmAtomicValue(true);
        }
        else
        {
            return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// Indexes both lists in step; the caller has already made the counts equal, so every index is
    /// in range for the right list too.
    /// </summary>
    private static bool EqualXdmValues(XdmValue left, XdmValue right)
    {
        for (int i = 0; i < left.Count; i++)
        {
            if (!SEqual(left.GetList()[i], right.GetList()[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool SEqual(XdmItem item1, XdmItem item2)
    {
        if (item1.IsAtomic() && !item2.IsAtomic())
        {
            return false;
        }
        else if (!item1.IsAtomic() && item2.IsAtomic())
        {
            return false;
        }
        else
        {
            if (item1.IsAtomic() && item2.IsAtomic())
            {
                // Atomic items are equal when their unwrapped underlying values are Equal; a mixed
                // pair of atomic value and node was already rejected above.
                GroundedValue x = item1.Unwrap();
                Sequence y = item2.Unwrap();
                if (!x.Equals(y))
                {
                    return false;
                }
            }
            if (!item1.IsAtomic() && !item2.IsAtomic())
            {
                XdmNode x = (XdmNode)item1.Simplify();
                XdmNode y = (XdmNode)item2.Simplify();
                var mngr = new XmlNamespaceManager(new NameTable());
                // Binds each node's prefix to its own namespace so its outer XML can be parsed on
                // its own; both nodes are parsed the same way.
                mngr.AddNamespace(x.NodeName.Prefix, x.NodeName.ToXmlQualifiedName().Namespace);
                var mngr2 = new XmlNamespaceManager(new NameTable());
                mngr2.AddNamespace(y.NodeName.Prefix, y.NodeName.ToXmlQualifiedName().Namespace);
                var xElement1 = ParseElement(x.OuterXml, mngr);
                var xElement2 = ParseElement(y.OuterXml, mngr2);
                if (!XNode.DeepEquals(xElement1, xElement2))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Parses the text as an element fragment, resolving prefixes through the given namespace
    /// manager by way of the parser context.
    /// </summary>
    public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
    {
        var context = new XmlParserContext(null, mngr, null, XmlSpace.None);
        var reader = new XmlTextReader(strXml, XmlNodeType.Element, context);
        return XElement.Load(reader);
    }
}
