/*
 * Returns the start of an XBRL period element as a date-time value, taken from the text of its
 * first startDate or instant child.
 */
using System;
using System.Linq;
using System.Xml;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class PeriodStartXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		// Stays null unless a matching child is found, and a null value here raises the
		// forever-period error below.
		string flag = null;
		// No argument, or an empty one, yields the empty sequence rather than an error.
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Child);
		while (enumerator.MoveNext())
		{
			var i = (XdmNode)enumerator.Current;
			var item = "";
			if (i.NodeType == XmlNodeType.Element)
			{
				item = i.NodeName.LocalName;
				// Matching looks only at the local name, so a child of either kind in any
				// namespace ends the scan at the first hit.
				if ((item.Equals("startDate") || item.Equals("instant")))
				{
					flag = i.StringValue;
					break;
				}
			}
		}
		if (flag == null)
		{
			throw new XfiException("error xfie:PeriodIsForever");
		}
		XdmAtomicValue result = null;
		DateTime result2 = new DateTime();
		if (!DateTime.TryParse(flag, out result2))
		{
			return result;
		}
		result = new XdmAtomicValue(result2);
		return result;
	}
}
