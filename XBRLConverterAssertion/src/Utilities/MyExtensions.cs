/*
 * Gathers string, XML and XPath-value helpers for the assertion code. String helpers pull
 * $-prefixed variable names out of expressions, split qualified names into prefix and local name
 * with a process-wide cache for local names, and rewrite max() and min() calls over period dates
 * so that their argument ends in /xs:date(.). XML helpers read attributes, copy an XElement into
 * an XmlDocument and build a namespace manager from the root's declarations. Value helpers rewrap
 * XdmNode and XdmAtomicValue results as string or decimal atomic values, and CartesianProduct
 * combines any number of collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using XBRLConverter.Assertion.Expression;

using XPathParser.Api;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Utilities
{
    public static class MyExtensions
    {
        /// <summary>
        /// Created on the first CheckSelectorExpression call and reused by every later call.
        /// </summary>
        private static SelectorExpressionChecker expressionChecker = null;

        public static string CheckSelectorExpression(this string expression)
        {
            if (expressionChecker == null)
                expressionChecker = new SelectorExpressionChecker();

            return expressionChecker.Check(expression);
        }

        internal static List<string> GetVaribles(this string expression)
        {
            // Captures the name after each $: optional colon-ended prefixes, a word, then words
            // joined by a single - or . character; for "$a:b-c + $x + $x" the result holds a:b-c
            // and x, with the repeat dropped by Distinct.
            var regExp = new Regex(@"(?<=\$)((\w+\:{1})*\w+((\-|\.){1}\w+)*)");

            return regExp.Matches(expression).OfType<Match>()
                    .Select(m => m.Value)
                    .Distinct()
                    .ToList();
        }

        internal static string GetAttributeValue(this XElement xElement, string localName)
        {
            String value = "";
            // Compares local names only, so a namespaced attribute matches too; when several
            // match, the last one in document order wins, and no match gives an empty string.
            foreach (XAttribute attribute in xElement.Attributes())
            {
                if (attribute.Name.LocalName.Equals(localName))
                {
                    value = attribute.Value;
                }
            }
            return value;
        }

        internal static string GetAttrValue(this XElement xElement, string name)
        {
            // Unlike GetAttributeValue, the name must match exactly, namespace included.
            return xElement.Attribute(name)?.Value ?? string.Empty;
        }

        internal static T GetFirst<T>(this IEnumerator enumerator)
        {
            // Rewinds, then advances once only if Current is null, and returns that element when
            // it is a T; any other element, or none, gives default(T).
            enumerator.Reset();

            if (enumerator.Current == null)
                enumerator.MoveNext();

            object item = enumerator.Current;
            if (item is T variable)
            {
                return variable;
            }

            return default(T);
        }

        internal static XmlNode GetXmlNode(this XElement element)
        {
            using (var xmlReader = element.CreateReader())
            {
                var xmlDoc = new XmlDocument();
                // The element is read into a new XmlDocument, and the document node itself is
                // returned, not its root element.
                xmlDoc.Load(xmlReader);
                return xmlDoc;
            }
        }

        public static XmlNamespaceManager CreateNamespaceManager(this XDocument doc) {
            var namespaceManager = new XmlNamespaceManager(doc.CreateReader().NameTable);

            // Only namespace declarations on the root element are registered, so prefixes declared
            // deeper in the document are absent.
            foreach (var attribute in doc.Root.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    var localName = attribute.Name.LocalName;
                    // The default namespace declaration has the local name xmlns and is registered
                    // under the empty prefix.
                    if (localName.Equals("xmlns")) {
                        localName = string.Empty;
                    }
                    namespaceManager.AddNamespace(localName, attribute.Value);
                }
            }

            return namespaceManager;
        }

        /// <summary>
        /// Performs Cartesian Product for N collections
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            // An empty outer collection is returned as it is; the seed below would otherwise yield
            // one empty combination.
            if (!sequences.Any())
                return sequences;

            // Seed of a single empty tuple, so the first sequence turns into one-element tuples.
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };

            return sequences.Aggregate(
              emptyProduct,
              (accumulator, sequence) =>
              {
                  // Each tuple so far is extended by every item of the next sequence: {1,2} then
                  // {a,b} gives (1,a), (1,b), (2,a), (2,b), and an empty inner sequence empties
                  // the whole result. Nothing is computed until the result is enumerated.
                  return from accseq in accumulator
                         from item in sequence
                         select accseq.Concat(new[] { item });
              });
        }

        public static string InsertXsdate(this string expression)
        {
            // The pattern needs a max( or min( call whose argument is an optional slash-separated
            // path ending in xbrli:instant, xbrli:startDate or xbrli:endDate right before the
            // closing bracket; with no such match anywhere the text is returned unchanged.
            string pattern = @"(max|min)\({1}\s*\/*(\w+\:*\w*\/{1})*(xbrli\:instant|xbrli\:startDate|xbrli\:endDate)\){1}";
            if (!Regex.IsMatch(expression, pattern))
            {
                return expression;
            }

            string[] terms = { "max", "min" };
            string[] metrics = { "xbrli:instant", "xbrli:startDate", "xbrli:endDate" };

            if (terms.Any(x => expression.Contains(x)))
            {
                // Walks the text handling each max or min hit found by plain substring search; for
                // "max(xbrli:period/xbrli:instant)" the closing bracket is at index 30, the
                // argument holds xbrli:instant, and the result is
                // "max(xbrli:period/xbrli:instant/xs:date(.))".
                int i = 0;
                while (i < expression.Length)
                {
                    // "max" and "min" are both searched, and the nearer hit is taken.
                    var nextIndex = expression.IndexOf(terms[0], i);
                    string termFn = terms[0];
                    for (int j = 1; j < terms.Length; ++j)
                    {
                        var tempNextIndex = expression.IndexOf(terms[j], i);
                        if (tempNextIndex != -1 && (nextIndex == -1 || tempNextIndex < nextIndex))
                        {
                            nextIndex = tempNextIndex;
                            termFn = terms[j];
                        }
                    }
                    
                    if (nextIndex == -1)
                    {
                        i = expression.Length;
                    }
                    else
                    {
                        i = nextIndex + termFn.Length;
                        var prevBracketsIndex = i;

                        var bracketsCount = 0;
                        // Finds the bracket that closes the one at i by counting nesting depth;
                        // the character at i must be '(' or the depth stays zero and the scan
                        // stops at once.
                        for (int j = i; j < expression.Length; ++j)
                        {
                            if (expression[j] == '(')
                                bracketsCount++;
                            else if (expression[j] == ')')
                                bracketsCount--;

                            if (bracketsCount == 0)
                            {
                                prevBracketsIndex = j;
                                break;
                            }
                        }

                        // Not a call with balanced brackets; the search resumes after the name.
                        if (prevBracketsIndex == i)
                            continue;

                        var currentBracketsIndex = prevBracketsIndex;
                        for (int j = prevBracketsIndex; j > i; --j)
                        {
                            if (expression[j] != ' ')
                                break;

                            currentBracketsIndex--;
                        }

                        string dateMetric = "/xs:date(.)";
                        string[] dateMetrics = { "/xs:date(.)", "/xsd:date(.)" };
                        // Both suffixes are checked against the text ending at the closing
                        // bracket; the test against 11 keeps the Substring start non-negative for
                        // the 11- and 12-character suffixes.
                        if (currentBracketsIndex > 11)
                        {
                            bool isEndsWithDateMetric = false;
                            foreach (var item in dateMetrics)
                            {
                                if (expression.Substring(currentBracketsIndex - item.Length, item.Length) == item)
                                {
                                    // An argument that already ends in a date suffix is left alone
                                    // and scanning resumes at its closing bracket, so running the
                                    // method twice adds nothing more.
                                    i = prevBracketsIndex;
                                    isEndsWithDateMetric = true;
                                    break;
                                }
                            }

                            if (isEndsWithDateMetric)
                                continue;
                        }

                        // The argument text between the brackets, without the brackets themselves.
                        var value = expression.Substring(i + 1, prevBracketsIndex - i - 1);

                        bool isContainsDateMetric = false;
                        // Any of the three date names anywhere in the argument is enough here, so
                        // calls that the pattern alone would not match can also be changed once
                        // the pattern has matched elsewhere.
                        foreach (var item in metrics)
                        {
                            if (value.Contains(item))
                            {
                                isContainsDateMetric = true;
                                break;
                            }
                        }

                        if (isContainsDateMetric)
                        {
                            // Inserting shifts later text, so i jumps past the added suffix; when
                            // nothing is inserted, i stays just after the function name, so calls
                            // nested in the argument are still visited.
                            expression = expression.Insert(prevBracketsIndex, dateMetric);
                            i = prevBracketsIndex + dateMetric.Length;
                        }
                    }
                }
            }

            return expression;
        }

        public static XdmValue GetStringValue(this XdmValue xdmValue)
        {
            XdmValue sValue = xdmValue;
            // For a node, the string value of its first child node is used; a node with no
            // children gives an empty string.
            if (xdmValue is XdmNode node)
                sValue = new XdmAtomicValue(node.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>()?.StringValue ?? string.Empty);

            // An atomic value is rewrapped as its string form, so a number comes back as a string;
            // any other XdmValue kind is returned unchanged.
            if (xdmValue is XdmAtomicValue value)
                sValue = new XdmAtomicValue(value.StringValue);

            return sValue;
        }

        public static XdmValue TryConvertToDecimal(this XdmValue xdmValue, bool forBindAsSequence, bool varsInArifmeticExpression)
        {
            XdmValue sValue = xdmValue;
            // For a node, only the first child's text is parsed, by decimal.TryParse under the
            // current culture; unparsable text or a childless node leaves the node itself.
            if (xdmValue is XdmNode node)
            {
                var xdmNode = node.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>();
                // A parsed zero replaces the node only when forBindAsSequence or
                // varsInArifmeticExpression is set; with both false, a child text of 0 keeps the
                // node, while 5 becomes the decimal 5.
                if (xdmNode != null && decimal.TryParse(xdmNode.StringValue, out decimal val))
                    if (forBindAsSequence || varsInArifmeticExpression || (!varsInArifmeticExpression && val != 0))
                        sValue = new XdmAtomicValue(val);
            }

            // Atomic values whose text parses are always converted, zero included, whatever the
            // two flags say.
            if (xdmValue is XdmAtomicValue value && decimal.TryParse(value.StringValue, out decimal val2))
                sValue = new XdmAtomicValue(val2);

            return sValue;
        }

        //Словарь не должен мешать другим тестам
        private static readonly Dictionary<string, string> localNameCache = new Dictionary<string, string>();

        public static string GetLocalName(this string valueQN)
        {
            // Results are cached per input string for the life of the process and shared by all
            // callers.
            if (!localNameCache.TryGetValue(valueQN, out string localName))
            {
                var splittedConcept = valueQN.Split(':');
                // Only the part after the first colon is kept, trimmed: " ns:Item " gives "Item"
                // and "a:b:c" gives "b"; text without a colon is trimmed whole.
                if (splittedConcept.Length > 1)
                    localName = splittedConcept[1].Trim();
                else
                    localName = splittedConcept[0].Trim();
                
                localNameCache.Add(valueQN, localName);
            }

            return localName;
        }

        public static string GetPrefix(this string qname)
        {
            // Returns the untrimmed text before the first colon, such as xbrli for xbrli:instant,
            // or an empty string when there is no colon.
            var splittedConcept = qname.Split(':');
            if (splittedConcept.Length > 1)
                return splittedConcept[0];
            return string.Empty;
        }
    }
}
