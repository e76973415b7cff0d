/*
 * Hands out one expression context per XElement, built with the configured processor or the shared
 * XPath2Processor one, and caches it for reuse. A process-wide instance is created on first
 * access. Clear empties this cache together with the expression factory's compiled expressions,
 * and Dispose also drops the instance so that the next access builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable
    {
        private static XPath2ExpressionContextFactory instance;

        protected Dictionary<XElement, IExpressionContext> contexts = new Dictionary<XElement, IExpressionContext>();

        protected XPathParser.Api.Processor processor;

        public Processor Processor
        {
            get
            {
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

        public static XPath2ExpressionContextFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new XPath2ExpressionContextFactory();
                }
                return instance;
            }
        }

        public IExpressionContext GetExpressionContext(XElement context)
        {
            IExpressionContext expressionContext;
            // XElement compares by reference, so two elements with identical content get separate
            // contexts.
            if (contexts.TryGetValue(context, out expressionContext))
            {
                return expressionContext;
            }
            expressionContext = new XPath2ExpressionContext(Processor, context);
            contexts.Add(context, expressionContext);
            return expressionContext;
        }

        public void Clear()
        {
            contexts?.Clear();
            // Compiled expressions cache results keyed by context objects, so both caches are
            // emptied together.
            XPath2ExpressionFactory.Instance.Clear();
        }

        public void Dispose()
        {
            Clear();
            instance = null;
        }
    }
}
