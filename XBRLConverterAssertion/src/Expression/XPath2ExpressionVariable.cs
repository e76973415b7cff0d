/*
 * A named expression variable that takes its value from any IGetXdmValue source and, unless bound
 * as a sequence, reduces that value to one item.
 */
using System.Linq;
using XBRLConverter.Assertion.Instance;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Переменные выражения XPath2
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class XPath2ExpressionVariable<T> : IExpressionVariable
        where T: IGetXdmValue
    {
        public string Name { get; set; }
        
        public bool BindAsSequence { get; set; }
        
        public T Value { get; set; }

        public XPath2ExpressionVariable(string name, T value, bool bindAsSequence = false)
        {
            Name = name;
            Value = value;
            BindAsSequence = bindAsSequence;
        }

        public virtual XdmValue GetXdmValue()
        {
            XdmValue result = Value.GetXdmValue();
            // For example a value of three facts with BindAsSequence false yields only the first;
            // empty or single-item values pass through unchanged.
            if (!BindAsSequence && result.Count > 1)
            {
                result = result.FirstOrDefault();
            }
            return result;
        }
    }
}
