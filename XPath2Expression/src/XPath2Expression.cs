/*
 * Wraps one XPath expression. The constructor collects its $-variable names, then compiles the
 * text, after the InsertXsdate and CheckSelectorExpression rewrites, into a selector that is kept
 * and reused. Evaluation binds the supplied variables onto that selector, sets the context item
 * and runs it. Results are cached per context only when the expression has no variables. On set
 * error messages both compiling and evaluating retry: concept-label is swapped for
 * concept-label-string, a date with a one-digit month or day is zero-padded, and variables
 * reported as unset are given an empty string.
 */
using System.Xml;
using XPath2Expression.Functions;
using XPath2Expression.Utilities;
using XPathParser.Api;

namespace XPath2Expression;
public class XPath2Expression : IExpression
{
    protected string expression;
    protected List<XmlQualifiedName> variableNames;
    protected Processor processor;
    protected XPathSelector selector;
    protected XPathCompiler compiler;
    protected XmlNamespaceManager namespaces;

    /// <summary>
    /// The result of an expression without variables depends only on the context, so it is stored
    /// here after the first evaluation.
    /// </summary>
    protected Dictionary<IExpressionContext, XPath2Value> results= new();

    public XPath2Expression(Processor processor, XmlNamespaceManager namespaces, string expression)
    {
        this.expression = expression;
        this.namespaces = namespaces;
        this.processor = processor;
        // Variable names must be known before GetSelector, because DeclareVariables declares them
        // on the compiler.
        variableNames = GetVaribles(namespaces, expression);
        GetSelector();
    }

    protected void GetSelector()
    {
        // A new compiler is made on every call, so namespaces and variables are declared again
        // before compiling.
        compiler = processor.NewXPathCompiler();
        DeclareVariables();
        try
        {
            selector = compiler.Compile(expression.InsertXsdate().CheckSelectorExpression()).Load();
        }
        catch (Exception e)
        {
            // concept-label()
            if (e.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
            {
                selector = compiler.Compile(expression.Replace("concept-label", "concept-label-string").InsertXsdate().CheckSelectorExpression()).Load();
            }
            else
            {
                // invalid date xbrl equal(xbrli:startdate, xbrli:instant, '2019-1-31') work perfectly but not xPath2 compiler
                int startIndex, endIndex;
                // Only this message shape is handled; any other exception is rethrown. The date is
                // the text between the first two double quotes in the message.
                if (e.Message.StartsWith("Invalid date") && e.Message.EndsWith("must be two digits)"))
                {
                    startIndex = e.Message.IndexOf('\"');
                }
                else
                    throw;
                endIndex = e.Message.IndexOf('\"', startIndex + 1);
                var date = e.Message.Substring(startIndex + 1, endIndex - startIndex - 1);
                var parts=date.Split('-');
                // The quoted date is padded in place, e.g. "2019-1-31" becomes "2019-01-31", and
                // the whole expression is compiled again.
                selector = compiler.Compile(expression.InsertXsdate().CheckSelectorExpression().Replace(date, $"{parts[0]}-{parts[1].PadLeft(2, '0')}-{parts[2].PadLeft(2, '0')}")).Load();
            }
        }
    }

    /// <summary>
    /// A prefixed name is resolved through the namespace manager, while a name without a prefix
    /// gets no namespace. This method is also run on error messages to collect the $-names they
    /// mention.
    /// </summary>
    protected static List<XmlQualifiedName> GetVaribles(XmlNamespaceManager namespaces, string expression)
    {
        var names = new List<XmlQualifiedName>();
        var vars = expression.GetVaribles();
        foreach (var v in vars)
        {
            var prefix = v.GetPrefix();
            var name = prefix.Length>0?new XmlQualifiedName(v.GetLocalName(), namespaces.LookupNamespace(prefix)):new(v);
            names.Add(name);
        }
        return names;
    }

    /// <summary>
    /// Every non-empty prefix in the manager is declared on the compiler, then each variable under
    /// the prefix looked up for its namespace.
    /// </summary>
    protected void DeclareVariables()
    {
        // declare namespaces
        foreach (var ns in namespaces)
        {
            var prefix = ns as string;
            if (prefix != null && prefix != string.Empty)
            {
                compiler.DeclareNamespace(prefix, namespaces.LookupNamespace(prefix));
            }
        }

        foreach (var name in variableNames)
        {
            compiler.DeclareVariable(new QName(namespaces.LookupPrefix(name.Namespace), name.Namespace, name.Name));
        }
    }


    public bool HasVariables => variableNames != null && variableNames.Count > 0;

    /// <summary>
    /// Only variables named in this expression are set; others in the list are ignored. Values stay
    /// on the shared selector until they are overwritten.
    /// </summary>
    public void BindVariables(List<IExpressionVariable> expressionVariables)
    {
        foreach (var variable in expressionVariables)
        {
            if (variableNames.Contains(variable.Name))
            {
                var xdmValue = variable.GetXdmValue();
                selector.SetVariable(new QName(namespaces.LookupPrefix(variable.Name.Namespace), variable.Name.Namespace, variable.Name.Name), xdmValue);
            }
        }
    }

    public XPath2Value EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
    {
        if (!HasVariables && results.TryGetValue(context, out var cachedValue))
            return cachedValue;
        // If the expression has variables but no list is given, the selector keeps the values
        // bound by earlier calls.
        if (HasVariables && expressionVariables != null)
        {
            BindVariables(expressionVariables);
        }
        selector.ContextItem = context.GetXdmItem();
        XPath2Value value;
        try
        {
            value=new XPath2Value(selector.Evaluate());
        }
        catch (Exception e)
        {
            // No value has been supplied for variable:
            if (e.Message.StartsWith("No value has been supplied for variable"))
            {
                // Names are read from the message text, so only those written there with a $ are
                // bound, each to an empty-string atomic value, before evaluating once more.
                var missingVariables = GetVaribles(namespaces, e.Message);
                var xpe = new List<IExpressionVariable>();
                foreach (var missingV in missingVariables)
                {
                    var ev = new XPath2ExpressionVariable<XPath2XdmValueAdapter>(missingV, new XPath2XdmValueAdapter(new XdmAtomicValue("")));
                    xpe.Add(ev);
                }
                BindVariables(xpe);
                value = new XPath2Value(selector.Evaluate());
            }
            // invalid date xbrl equal(xbrli:startdate, xbrli:instant, '2019-1-31') work perfectly but not xPath2 compiler
            else
            {
                int startIndex, endIndex;
                if (e.Message.StartsWith("Invalid date") && e.Message.EndsWith("must be two digits)"))
                {
                    startIndex = e.Message.IndexOf('\"');
                }
                else
                    throw;
                endIndex = e.Message.IndexOf('\"', startIndex + 1);
                var date = e.Message.Substring(startIndex + 1, endIndex - startIndex - 1);
                var parts = date.Split('-');
                var paddedDate = $"{parts[0]}-{parts[1].PadLeft(2, '0')}-{parts[2].PadLeft(2, '0')}";
                // Like the compile-time fallback, a fresh selector over the whole expression with
                // the date padded is compiled, and matching variables are rebound onto it, a
                // variable holding the date with the date padded.
                var newSelector = compiler.Compile(expression.InsertXsdate().CheckSelectorExpression().Replace(date, paddedDate)).Load();
                // The retry selector takes the context item that was just set on selector.
                newSelector.ContextItem = selector.ContextItem;
                foreach (var variable in expressionVariables ?? new List<IExpressionVariable>())
                {
                    if (variableNames.Contains(variable.Name))
                    {
                        var xdmValue = variable.GetXdmValue();
                        // A bound value whose string form equals the unpadded date is replaced by
                        // the padded one.
                        if (xdmValue.ToString() == date)
                            xdmValue = new XdmAtomicValue(paddedDate);
                        newSelector.SetVariable(new QName(namespaces.LookupPrefix(variable.Name.Namespace), variable.Name.Namespace, variable.Name.Name), xdmValue);
                    }
                }

                // The retry selector serves this call only. The stored selector is unchanged, so
                // later calls go through this fallback again.
                value = new XPath2Value(newSelector.Evaluate());
            }

        }

        // cache result if expression has no variables
        if (!HasVariables)
            results.Add(context, value);
        return value;
    }

    public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
    {
        return EvaluateExpression(context, expressionVariables).GetResult<T>();
    }




    /// <summary>
    /// Returns the stored list itself, so a caller that changes it changes this expression's list.
    /// </summary>
    public List<XmlQualifiedName> GetExpressionVariableNames()
    {
        if (!HasVariables)
            return new List<XmlQualifiedName>();
        return variableNames;
    }
}
