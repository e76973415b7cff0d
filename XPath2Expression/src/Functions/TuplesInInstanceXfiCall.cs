/*
 * Returns, in document order, the child elements of the given element that carry no unqualified
 * contextRef attribute and lie outside the XBRL instance and linkbase namespaces; children that
 * are not elements are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class TuplesInInstanceXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child);
		var list = new List<XdmNode>();
		while (enumerator.MoveNext())
		{
			var current = (XdmNode)enumerator.Current;
			if (current.NodeType == XmlNodeType.Element)
			{
				// An unqualified contextRef attribute marks an item, so its
				// absence marks a tuple candidate.
				if (!current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
				{
					// Excluding these two namespaces keeps the instance's own structures, such as
					// xbrli:context and xbrli:unit, out of the result.
					if (!current.NodeName.ToXmlQualifiedName().Namespace.Equals("http://www.xbrl.org/2003/instance"))
					{
						if (!current.NodeName.ToXmlQualifiedName().Namespace.Equals("http://www.xbrl.org/2003/linkbase"))
						{
							list.Add(current);
						}
					}
				}
			}
		}
		return new XdmValue(list);
	}
}
