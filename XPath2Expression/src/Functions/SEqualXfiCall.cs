/*
 * Decides xfi:s-equal for two sequences: they must have the same length, and each pair of items at
 * the same position must be equal. Atomic items are compared by their unwrapped values, and nodes
 * by a deep comparison of their XML after it is parsed again.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class SEqualXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		if (!arguments.Any())
		{
			return XdmEmptySequence.Instance;
		}
		var xdmValue = arguments[0];
		// A call with only one argument compares it against the empty sequence.
		var xdmValue2 = arguments.Length > 1 ? arguments[1] : XdmEmptySequence.Instance;
		// Sequences of different lengths are unequal before any item is compared; lengths 2 and 3,
		// for example, give false.
		var flag = xdmValue.Count != xdmValue2.Count;
		if (flag)
		{
			return new XdmAtomicValue(false);
		}
		var flag2 = EqualXdmValues(xdmValue, xdmValue2);
		if (flag2)
		{
			return new XdmAtomicValue(true);
		}
		return new XdmAtomicValue(false);
	}

	private static bool EqualXdmValues(XdmValue left, XdmValue right)
	{
		for (var i = 0; i < left.Count; i++)
		{
			// Both lists have equal counts here, so indexing the right list by the left list's
			// positions stays in range.
			var flag = SEqual(left.GetList()[i], right.GetList()[i]);
			if (!flag)
			{
				return false;
			}
		}
		return true;
	}

	private static bool SEqual(XdmItem item1, XdmItem item2)
	{
		// An atomic item never equals a node, whichever side it is on.
		if (item1.IsAtomic() && !item2.IsAtomic())
		{
			return false;
		}
		if (!item1.IsAtomic() && item2.IsAtomic())
		{
			return false;
		}
		if (item1.IsAtomic() && item2.IsAtomic() && !item1.Unwrap().Equals(item2.Unwrap()))
		{
			return false;
		}
		if (!item1.IsAtomic() && !item2.IsAtomic())
		{
			var xdmNode = (XdmNode)item1.Simplify();
			var xdmNode2 = (XdmNode)item2.Simplify();
			var xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
			// Each node's prefix is bound to its own namespace so that its serialised XML
			// can be parsed without its original namespace declarations.
			xmlNamespaceManager.AddNamespace(xdmNode.NodeName.Prefix, xdmNode.NodeName.ToXmlQualifiedName().Namespace);
			var xmlNamespaceManager2 = new XmlNamespaceManager(new NameTable());
			xmlNamespaceManager2.AddNamespace(xdmNode2.NodeName.Prefix, xdmNode2.NodeName.ToXmlQualifiedName().Namespace);
			// Both nodes are parsed the same way, each with its own context.
			var node = ParseElement(xdmNode.OuterXml, xmlNamespaceManager);
			var other = ParseElement(xdmNode2.OuterXml, xmlNamespaceManager2);
			var flag = !XNode.DeepEquals(node, other);
			if (flag)
			{
				return false;
			}
		}
		return true;
	}

	public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
	{
		// The parser context supplies the namespace bindings, and XmlNodeType.Element makes
		// XmlTextReader read the string as an element fragment, which XElement.Load turns into a
		// tree.
		var inputContext = new XmlParserContext(null, mngr, null, XmlSpace.None);
		var reader = new XmlTextReader(strXml, XmlNodeType.Element, inputContext);
		return XElement.Load(reader);
	}
}
