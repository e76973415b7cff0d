/*
 * A variable over a fact item that chooses the form of its value by the fact's type. Typed
 * non-numeric facts pass through as they are, untyped non-numeric facts become their string value,
 * and numeric facts go through decimal conversion with the sequence and arithmetic flags.
 */
using System;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    internal class XPath2ExpressionVariableNumeric : XPath2ExpressionVariable<FactItem>
    {
        private readonly bool varsInArifmeticExpression;
        public XPath2ExpressionVariableNumeric(string name, FactItem value, bool bindAsSequence = false, bool varsInArifmeticExpression = false) 
            : base(name, value, bindAsSequence)
        {
            this.varsInArifmeticExpression = varsInArifmeticExpression;
        }

        public override XdmValue GetXdmValue()
        {
            if ((Value.Type != null) && (Value.IsNumeric == false))
            {
                return base.GetXdmValue();
            }
            if (Value.IsNumeric == false)
            {
                return base.GetXdmValue().GetStringValue();
            }

            return base.GetXdmValue().TryConvertToDecimal(BindAsSequence, varsInArifmeticExpression);
        }
    }
}
