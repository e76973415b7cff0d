/*
 * Compiles one XPath expression into a reusable selector and evaluates it against a context item
 * with optional variable values. The constructor reads the variable names from the text and
 * declares them and the namespace prefixes on a fresh compiler. Each evaluation resets every
 * declared variable to an empty sequence, binds the supplied ones and runs the selector. Results
 * are cached per context only when the expression has no variables. The generic overload converts
 * the raw result to a boolean, string, qualified name or other simple type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;
using XBRLConverter.Assertion.Instance;
using System.Xml;

namespace XBRLConverter.Assertion.Expression
{
    public class XPath2Expression : IExpression
    {
        protected string expression;

        protected List<string> variableNames;
        
        protected Processor processor;

        protected XPathSelector selector;
        protected XPathCompiler compiler;

        protected Dictionary<string, string> namespaces;

        /// <summary>
        /// Keyed by the context object and used only for variable-free expressions, whose result
        /// depends on the context alone.
        /// </summary>
        protected Dictionary<IExpressionContext, XdmValue> results = new Dictionary<IExpressionContext, XdmValue>();

        public XPath2Expression(Processor processor, Dictionary<string, string> namespaces, string expression)
        {
            this.expression = expression;
            this.namespaces = namespaces;
            this.processor = processor;
            this.variableNames = expression.GetVaribles();
            InitSelector();
        }

        private void InitSelector()
        {
            compiler = processor.NewXPathCompiler();
            DeclareVariables();
            try
            {
                // The text passes through InsertXsdate and CheckSelectorExpression before
                // compiling, and every later evaluation reuses the selector built here.
                selector = compiler.Compile(expression.InsertXsdate().CheckSelectorExpression()).Load();
            }
            catch (Exception ex) when (ex.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
            {
                // Only when compilation fails with exactly this message, every occurrence of
                // concept-label is renamed to concept-label-string and the text is compiled once
                // more; any other error, or a second failure, propagates.
                selector = compiler.Compile(expression.Replace("concept-label", "concept-label-string")
                                                      .InsertXsdate().CheckSelectorExpression()).Load();
            }
        }

        private void DeclareVariables()
        {
            foreach (var kv in namespaces)
            {
                compiler.DeclareNamespace(kv.Key, kv.Value);
            }
            foreach (var vn in variableNames)
            {
                // A prefixed name is declared with the URI mapped to its prefix and keeps the full
                // prefixed text as its name; a prefix missing from the map throws
                // KeyNotFoundException. BindVariables and ClearVariables build names the same way,
                // so they address the same variables.
                string prefix = vn.GetPrefix();
                if (prefix.Length > 0)
                {
                    compiler.DeclareVariable(new QName(namespaces[prefix], vn));
                }
                else
                {

                    compiler.DeclareVariable(new QName(vn));
                }
            }
        }

        public bool HasVariables
        {
            get
            {
                return (variableNames?.Count ?? 0) > 0;
            }

        }

        public void BindVariables(List<IExpressionVariable> expressionVariables)
        {
            foreach (var ev in expressionVariables)
            {
                // A supplied variable whose name does not occur in the expression is skipped
                // silently.
                if (variableNames.Contains(ev.Name))
                {
                    string prefix = ev.Name.GetPrefix();
                    XdmValue value = ev.GetXdmValue();
                    if (prefix.Length > 0)
                    {
                        selector.SetVariable(new QName(namespaces[prefix], ev.Name), value);
                    }
                    else
                    {
                        selector.SetVariable(new QName(ev.Name), value);
                    }
                }
            }
        }

        public void ClearVariables()
        {
            // Every declared variable is reset to the empty sequence, so values bound in an
            // earlier call on this shared selector cannot carry into the next one.
            XdmValue value = XdmEmptySequence.Instance;
            foreach (var key in variableNames)
            {
                string prefix = key.GetPrefix();
                if (prefix.Length > 0)
                {
                    selector.SetVariable(new QName(namespaces[prefix], key), value);
                }
                else
                {
                    selector.SetVariable(new QName(key), value);
                }
            }
        }

        public XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
        {
            XdmValue result;
            // A variable-free expression already evaluated for this same context object returns
            // the cached value without running the selector.
            if (!HasVariables && results.TryGetValue(context, out result))
            {
                return result;
            }
            if (HasVariables)
            {
                ClearVariables();
            }
            if (HasVariables && expressionVariables != null)
            {
                BindVariables(expressionVariables);
            }
            XdmItem item = context.GetXdmItem();
            selector.ContextItem = item;
            try
            {

                result = selector.Evaluate();
            }
            catch (Exception ex) when (ex.Message.StartsWith("No value has been supplied for variable"))
            {
                // When evaluation reports an unbound variable, GetVaribles pulls names out of the
                // error message. Each one is bound to an empty-string atomic value and the
                // evaluation is retried once; a failure in the retry propagates.
                List<string> vars = ex.Message.GetVaribles();

                List<IExpressionVariable> vs = new List<IExpressionVariable>();
                foreach (var item1 in vars)
                {
                    XPath2ExpressionVariable<XPath2XdmValueAdapter> v = new XPath2ExpressionVariable<XPath2XdmValueAdapter>(item1, new XPath2XdmValueAdapter(new XdmAtomicValue("")), false);
                    vs.Add(v);
                }
                BindVariables(vs);

                result = selector.Evaluate();
            }
            if (!HasVariables)
            {
                results.Add(context, result);
            }
            return result;
        }

        public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
        {
            XdmValue res = this.EvaluateExpression(context, expressionVariables);
            if (typeof(T) == typeof(bool))
            {
                // A boolean comes from compiling $vv1 on the shared compiler, binding the raw
                // result to it and taking its effective boolean value, so an empty sequence gives
                // false.
                compiler.DeclareVariable(new QName("vv1"));
                XPathSelector booleanSelector = this.compiler.Compile("$vv1").Load();
                booleanSelector.SetVariable(new QName("vv1"), res);
                return (T)(object)booleanSelector.EffectiveBooleanValue();
                }
            else
            {
                // An empty result yields default(T), for example null for a string or 0 for an
                // int.
                if (res.Simplify() is XdmEmptySequence) // если результат пустой
                {
                    return default;
                }

                XdmAtomicValue atomicValue = res.Simplify() as XdmAtomicValue;
                if (atomicValue != null)
                {
                    QName qname = atomicValue.Value as QName;
                    if (qname != null)
                    {
                        // XmlQualifiedName.ToString joins the namespace URI and the local name
                        // with a colon, not the prefix.
                        System.Xml.XmlQualifiedName qName = qname.ToXmlQualifiedName();
                        if (typeof(T) == typeof(System.Xml.XmlQualifiedName))
                        {
                            return (T)(object)qName;
                        }
                        if (typeof(T) == typeof(string))
                        {
                            return (T)(object)qName.ToString();
                        }
                        return (T)Convert.ChangeType(qName, typeof(T));
                    }

                    return (T)Convert.ChangeType(atomicValue.Value, typeof(T));
                }

                XdmNode node = res.Simplify() as XdmNode;
                if (node != null)
                {
                    // Only attribute, text and element nodes are converted through their string
                    // value; any other node kind falls through to the final ToString conversion.
                    if (node.NodeKind.ToString() == "Attribute" || node.NodeKind.ToString() == "Text" || node.NodeKind.ToString() == "Element" || node.NodeKind.ToString() == "element()")
                    {
                        return (T)Convert.ChangeType(node.StringValue, typeof(T));
                    }
                }
                else
                {
                    XdmValue nd = res.Simplify();
                    if (nd != null)
                    {
                        // A result with several items is joined with no separator, so items 1 and
                        // 2 become "12" before conversion.
                        StringBuilder stringBuilder = new StringBuilder();                                              
                        foreach (var item in nd.GetList())
                        {
                            stringBuilder.Append(item.ToString());
                        }
                        return (T)Convert.ChangeType(stringBuilder.ToString(), typeof(T));
                    }
                }

                return (T)Convert.ChangeType(res.ToString(), typeof(T));
            }
                
        }

        public List<string> GetExpressionVariableNames()
        {
            if (HasVariables)
            {
                // Returns the expression's own list, not a copy, so changing it changes which
                // variables later binding accepts.
                return variableNames;
            }
            return new List<string>();
        }
    }
}
