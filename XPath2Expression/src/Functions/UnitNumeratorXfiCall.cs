/*
 * Returns a measure from the numerator of an xbrli:unit element: a direct measure child when there
 * is one, otherwise a measure found under divide and then unitNumerator, or else the empty
 * sequence.
 */
using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class UnitNumeratorXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		XdmNode result = null;
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var xdmNode = (XdmNode)arguments[0];
		var enumerator = xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
		// A simple unit's first direct measure is returned at once, and any divide child is then
		// ignored.
		if (enumerator.MoveNext())
		{
			return (XdmNode)enumerator.Current;
		}
		var enumerator2 = xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
		while (enumerator2.MoveNext())
		{
			var enumerator3 = ((XdmNode)enumerator2.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitNumerator"));
			while (enumerator3.MoveNext())
			{
				var enumerator4 = ((XdmNode)enumerator3.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
				// Each measure overwrites result, so the last one found across all divide and
				// unitNumerator children is returned; with two measures, the second one is
				// returned.
				while (enumerator4.MoveNext())
				{
					result = (XdmNode)enumerator4.Current;
				}
			}
		}
		// When no measure is found, the result is the empty sequence.
		return result ?? (XdmValue)XdmEmptySequence.Instance;
	}
}
