/*
 * Finds the period of a fact in three steps: it reads the fact's contextRef attribute, scans the
 * context item's xbrli:context children for one whose id attribute equals that value, and returns
 * that context's first xbrli:period child, or the empty sequence when nothing matches.
 */
using System;
using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class PeriodXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		XdmNode result = null;
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
		var contextRef = "";
		while (enumerator.MoveNext())
		{
			var current = (XdmNode)enumerator.Current;
			if (current.NodeType == System.Xml.XmlNodeType.Attribute)
			{
				if (current.NodeName.LocalName.Equals("contextRef"))
				{
					contextRef = current.StringValue;
					break;
				}
			}
		}
		// The context item is cast to a node, so it must be the node whose direct children are the
		// contexts.
		var enumerator2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
		while (enumerator2.MoveNext())
		{
			var current2 = (XdmNode)enumerator2.Current;
			var enumerator3 = current2.EnumerateAxis(XdmAxis.Attribute);
			while (enumerator3.MoveNext())
			{
				var current3 = (XdmNode)enumerator3.Current;
				if (current3.NodeName.LocalName.Equals("id"))
				{
					if (current3.StringValue == contextRef)
					{
						var enumerator4 = current2.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
						// A matching context with no period child leaves result null, so the empty
						// sequence is returned.
						if (!enumerator4.MoveNext())
						{
							break;
						}
						result = (XdmNode)enumerator4.Current;
						break;
					}
				}
			}
		}
		return result ?? (XdmValue)XdmEmptySequence.Instance;
	}
}
