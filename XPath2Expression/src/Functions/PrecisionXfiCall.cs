/*
 * Reads the unqualified precision attribute of a fact element and returns it as an integer, or as
 * the raw string when the text is not an integer, for example INF.
 */
using System;
using System.Globalization;
using System.Linq;
using XPathParser.Api;

namespace XPath2Expression.Functions;

public class PrecisionXfiCall : ExtensionFunctionCall
{
	public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
	{
		var text = string.Empty;
		if (!arguments.Any() || arguments[0] is XdmEmptySequence)
		{
			return XdmEmptySequence.Instance;
		}
		var enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute, new QName("precision"));
		while (enumerator.MoveNext())
		{
			text = ((XdmNode)enumerator.Current).StringValue;
		}
		if (string.IsNullOrEmpty(text))
		{
			throw new XfiException("xfie:ItemIsNotNumeric");
		}
		// Surrounding whitespace is trimmed and the invariant culture is used, so " 4 " yields 4.
		if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var precision))
		{
			return new XdmAtomicValue(precision);
		}
		return new XdmAtomicValue(text);
	}
}
