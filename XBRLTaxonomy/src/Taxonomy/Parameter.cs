using System.Xml.XPath;
using XBRLTaxonomy.Taxonomy.Restrictions;
using System.Xml;
using XPath2Expression;
using System.Collections.Generic;
using XBRLTaxonomy.Utilities;

namespace XBRLTaxonomy.Taxonomy
{
    public class Parameter : Resource
    {
        /// <summary>
        /// Cached results keyed by instance document node; a missing entry means the value has not
        /// been evaluated yet.
        /// </summary>
        private readonly Dictionary<XmlNode, XPath2Value> valuesDict = new Dictionary<XmlNode, XPath2Value>();
        public Parameter(TaxonomyXBRL taxonomy, XML.xbrl_org_2008_variable.extendedParameter par) : base(taxonomy, par)
        {
            Name = par.name;
            Select = par.select;
            Required = par.required;
            As = par.@as;
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public XmlQualifiedName Name { get; set; }
        /// <summary>
        /// XPath выражение, которое будет вычислено процессором для этого параметра
        /// </summary>
        public string Select { get; set; }

        /// <summary>
        /// Является ли значение параметра обязательным. Если да, то процессор должен выдать 
        /// информацию о невыполнении соответствующих тестов в случае, если результат вычисления select – 
        /// пустой набор
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Атрибут as указывает тип значения, в которое должен быть преобразован результат вычисления select. 
        /// Если процессор не может сконвертировать результат вычисления select в тип указанный атрибутом as, программа 
        /// обработки XBRL должна выдать ошибку XBRL error:invalidParameterValue
        /// </summary>
        public XmlQualifiedName As { get; set; }

        /// <summary>
        /// A null instance document is evaluated against the taxonomy's empty instance document, so
        /// each document gets its own value.
        /// </summary>
        public XPath2Value GetValue(XmlNode instanceDocument = null)
        {
            var instanceDocumentNode = instanceDocument ?? Taxonomy.EmptyInstanceDocument;

            valuesDict.TryGetValue(instanceDocumentNode, out XPath2Value value);
            // The computed value is not stored in the dictionary here, so it is evaluated again on
            // every call unless something else fills the cache.
            return value ?? EvaluateValue(instanceDocumentNode);
        }

        /// <summary>
        /// Drops the cached value for one document; null clears the empty instance document entry,
        /// matching GetValue.
        /// </summary>
        public void ClearValue(XmlNode instanceDocument)
        {
            var instanceDocumentNode = instanceDocument ?? Taxonomy.EmptyInstanceDocument;
            valuesDict.Remove(instanceDocumentNode);
        }

        /// <summary>
        /// Parameters referenced in Select are evaluated first, recursively, against the same
        /// context and passed in as variables.
        /// </summary>
        private XPath2Value EvaluateValue(XmlNode context)
        {
            // Sets the namespaces on the shared factory instance, so every later expression built
            // by it uses this taxonomy's prefixes.
            XPath2ExpressionFactory.Instance.Namespaces = Taxonomy.NamsepaceManager;
            List<IExpressionVariable> variables = new List<IExpressionVariable>();
            foreach (var identity in Select.GetVaribles())
            {
                var prefix = identity.GetPrefix();
                var localName = identity.GetLocalName();

                XmlQualifiedName qname;
                // A prefixed variable name is resolved through the taxonomy namespace manager; an
                // unprefixed one is used as the qualified name directly.
                if (prefix != string.Empty)
                {
                    var nameSpace = Taxonomy.NamsepaceManager.LookupNamespace(prefix);
                    qname = new XmlQualifiedName(localName, nameSpace);
                }
                else
                {
                    qname = new XmlQualifiedName(identity);
                }

                // Variables that resolve to a null entry are skipped and not passed to the
                // expression.
                var param = Taxonomy.TaxonomyParameterByQname[qname];
                if (param != null)
                {
                    variables.Add(new XPath2ExpressionVariable<XPath2Value>(qname, param.GetValue(context), false));
                }
            }

            IExpressionContext expressionContext = XPath2ExpressionContextFactory.Instance.GetExpressionContext(context);

            return XPath2ExpressionFactory.Instance.GetExpression(Select).EvaluateExpression(expressionContext, variables);
        }
    }
}
