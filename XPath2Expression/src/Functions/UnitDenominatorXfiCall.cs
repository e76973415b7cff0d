using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

/// <summary>
/// Returns a measure taken from the unit argument.
/// </summary>
public class UnitDenominatorXfiCall : ExtensionFunctionCall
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
		// A unit that has a direct measure child has no denominator, so the result is the empty
		// sequence.
		if (enumerator.MoveNext())
		{
			return XdmEmptySequence.Instance;
		}
		var enumerator2 = xdmNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
		while (enumerator2.MoveNext())
		{
			var enumerator3 = ((XdmNode)enumerator2.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitDenominator"));
			while (enumerator3.MoveNext())
			{
				var enumerator4 = ((XdmNode)enumerator3.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
				// Every measure is visited and only the last is kept, so a denominator with
				// several measures returns only the last one.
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
