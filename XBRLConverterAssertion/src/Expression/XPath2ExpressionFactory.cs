/*
 * Compiles XPath expressions into XPath2Expression objects and caches them by their exact text.
 * All of them share one namespace map that starts with four prefixes. A process-wide instance is
 * created on first access. Each expression keeps a reference to the map and reads it again when
 * binding prefixed variables, so prefixes added later are seen there. Clear drops the compiled
 * expressions but keeps added namespaces; Dispose also resets the instance, so the next one starts
 * with only the four defaults.
 */
using System;
using System.Collections.Generic;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// выражения XPath2 
    /// </summary>
    public class XPath2ExpressionFactory : IExpressionFactory, IDisposable
    {
        /// <summary>
        /// экземпляр
        /// </summary>
        private static XPath2ExpressionFactory instance;
        /// <summary>
        /// Объект компиляции и выполнения выражений XPath 3.1.
        /// </summary>
        protected Processor processor;
        /// <summary>
        /// Namaespace`ы для компиляции выражений
        /// </summary>
        protected Dictionary<string, string> namespaces = new Dictionary<string, string>()
        {
            ["xfi"] = "http://www.xbrl.org/2008/function/instance",
            ["fn"] = "http://www.w3.org/2005/xpath-functions",
            ["xbrli"] = "http://www.xbrl.org/2003/instance",
            ["xbrldi"] = "http://xbrl.org/2006/xbrldi"

        };
        /// <summary>
        /// Скомпилированные выражения
        /// </summary>
        protected Dictionary<string, IExpression> expressions = new Dictionary<string, IExpression>();
        /// <summary>
        /// Объект компиляции и выполнения выражений XPath 3.1.
        /// </summary>
        public Processor Processor
        {
            get
            {
                // Without an explicitly set processor, the shared XPath2Processor instance is
                // used.
                if (processor == null)
                {
                    return XPath2Processor.Instance.Processor;
                }
                return processor;
                
            }

            set
            {
                processor = value;
            }
        }
        /// <summary>
        /// экземпляр
        /// </summary>
        public static XPath2ExpressionFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new XPath2ExpressionFactory();
                }
                return instance;
            }
        }
        /// <summary>
        /// Получить скомпилированное выражение
        /// </summary>
        /// <param name="expression">XPath-выражение</param>
        /// <returns>Скомпилированное выражение</returns>
        public virtual IExpression GetExpression(string expression)
        {
            IExpression cachedExpression;
            // The key is the exact string, so texts that differ only in whitespace are compiled
            // separately. Callers asking for the same text share one expression and its selector
            // state.
            if (expressions.TryGetValue(expression, out cachedExpression))
            {
                return cachedExpression;
            }
            cachedExpression = new XPath2Expression(Processor, this.Namespaces, expression);
            expressions.Add(expression, cachedExpression);
            return cachedExpression;
        }
        /// <summary>
        /// Namaespace`ы для компиляции выражений
        /// </summary>
        public Dictionary<string, string> Namespaces 
        { 
            get 
            {
                return namespaces;
            } 
            set 
            {
                // Setting merges into the map instead of replacing it. Null is ignored and only
                // prefixes not yet present are added, so an existing prefix keeps its first URI:
                // assigning {fn: X, my: Y} adds only my.
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        if (!namespaces.ContainsKey(item.Key))
                        {
                            namespaces.Add(item.Key, item.Value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// очистка кеша
        /// </summary>
        public void Clear()
        {
            expressions?.Clear();
        }
        /// <summary>
        /// Обнуляет кеш i экземпляр
        /// </summary>
        public void Dispose()
        {
            Clear();
            instance = null;
        }
    }
}
