/*
 * Decides xfi:u-equal for two sequences of the same length by comparing their items position by
 * position. Atomic items must have equal unwrapped values. For two nodes, GetUnit resolves each
 * node's unitRef to an xbrli:unit child of the context item, and the nodes count as equal when
 * both lack a unit or when their two unit elements, parsed again from their XML, are deeply equal;
 * the content of the nodes themselves is not compared.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class UEqualXfiCall : ExtensionFunctionCall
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
		// Different lengths give false at once, and equal lengths let the loop index both lists at
		// the same position.
		var flag = xdmValue.Count != xdmValue2.Count;
		if (flag)
		{
			return new XdmAtomicValue(false);
		}
		var i = 0;
		while (i < xdmValue.Count)
		{
			// The first unequal pair ends the loop with false; true is returned only after every
			// pair has matched.
			var flag2 = !UEqual(xdmValue.GetList()[i], xdmValue2.GetList()[i], context);
			if (!flag2)
			{
				i++;
				continue;
			}
			return new XdmAtomicValue(false);
		}
		return new XdmAtomicValue(true);
	}

	private static bool UEqual(XdmItem item1, XdmItem item2, DynamicContext context)
	{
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
			// GetUnit returns null when no unit matches; such items are equal only if neither has
			// a unit.
			var unit = GetUnit(context, xdmNode);
			var unit2 = GetUnit(context, xdmNode2);
			if (unit == null || unit2 == null)
			{
				return unit == null && unit2 == null;
			}
			var xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
			// Only the first node's prefix is bound, to the empty namespace, and the same manager
			// serves both parses.
			xmlNamespaceManager.AddNamespace(xdmNode.NodeName.Prefix, "");
			var node = ParseElement(unit.OuterXml, xmlNamespaceManager);
			var other = ParseElement(unit2.OuterXml, xmlNamespaceManager);
			var flag = !XNode.DeepEquals(node, other);
			if (flag)
			{
				return false;
			}
		}
		return true;
	}

	private static XdmNode GetUnit(DynamicContext context, XdmNode nodeA)
	{
		// The value of the first unitRef attribute names the unit to look up among the context
		// item's children.
		var enumerator = nodeA.EnumerateAxis(XdmAxis.Attribute, new QName("", "unitRef"));
		string text = "";
		while (enumerator.MoveNext())
		{
			var xdmNode = (XdmNode)enumerator.Current;
			if (xdmNode.NodeType == XmlNodeType.Attribute && xdmNode.NodeName.LocalName.Equals("unitRef"))
			{
				text = xdmNode.StringValue;
				break;
			}
		}
		var enumerator2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));
		while (enumerator2.MoveNext())
		{
			var xdmNode2 = (XdmNode)enumerator2.Current;
			var enumerator3 = xdmNode2.EnumerateAxis(XdmAxis.Attribute);
			while (enumerator3.MoveNext())
			{
				var xdmNode3 = (XdmNode)enumerator3.Current;
				// The first unit child whose id attribute equals that value is returned; the
				// search never goes below the context item's direct children.
				if (xdmNode3.NodeName.LocalName.Equals("id") && xdmNode3.StringValue == text)
				{
					return xdmNode2;
				}
			}
		}
		return null;
	}

	public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
	{
		var inputContext = new XmlParserContext(null, mngr, null, XmlSpace.None);
		var reader = new XmlTextReader(strXml, XmlNodeType.Element, inputContext);
		return XElement.Load(reader);
	}
}
