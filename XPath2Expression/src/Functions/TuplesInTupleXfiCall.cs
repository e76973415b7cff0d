/*
 * Returns, in document order, the child elements of the given tuple that have no unqualified
 * contextRef attribute. Unlike the instance version, no namespace is excluded, and text or other
 * children that are not elements are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class TuplesInTupleXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var xdmNode = (XdmNode)arguments[0];
		var enumerator = xdmNode.EnumerateAxis(XdmAxis.Child);
		var list = new List<XdmNode>();
		while (enumerator.MoveNext())
		{
			var current = (XdmNode)enumerator.Current;
			if (current.NodeType == XmlNodeType.Element)
			{
				if (!current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
				{
					list.Add(current);
				}
			}
		}
		return new XdmValue(list);
	}
}
