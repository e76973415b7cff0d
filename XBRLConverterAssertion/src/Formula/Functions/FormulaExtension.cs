using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Formula.Functions
{
    /// <summary>
    /// precision
    /// </summary>
    public class PrecisionXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// precision
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "precision"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum function argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument type
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // With TrustResultType true, the engine may rely on this declared type instead of
            // checking each returned value.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_INTEGER), '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new PrecisionXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class PrecisionXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>return</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            String returnString = null;

            // With no argument, or an empty one, the result is the empty sequence.
            if (arguments.Any() && !arguments[0].Empty)
            {
                // Only the unqualified "precision" attribute is read. An attribute with the same
                // local name in another namespace does not match.
                IEnumerator andChildNodesEnum = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute,
                                                new QName("precision"));
                // XML allows one attribute per name, so at most one value is read. If more were
                // enumerated, the last would win.
                while (andChildNodesEnum.MoveNext())
                {
                    returnString = ((XdmNode)(XdmNode)andChildNodesEnum.Current).StringValue;
                }
                // A fact without a precision attribute raises xfie:ItemIsNotNumeric rather than
                // giving the empty sequence.
                if (returnString == null)
                {
                    throw new XfiException("xfie:ItemIsNotNumeric");
                }
                // A whole-number precision is returned as the declared integer; other text, such
                // as INF, is wrapped as it stands.
                if (long.TryParse(returnString.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var precision))
                {
                    return new XdmAtomicValue(precision);
                }
                return new XdmAtomicValue(returnString);
            }
            else return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// context(fact)
    /// </summary>
    public class ContextXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// context(fact)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "context"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new ContextXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class ContextXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The contextRef attribute is matched by local name only, so its namespace is
                // ignored. The first match ends the scan.
                IEnumerator andChildNodesEnum = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
                // Stays empty when the fact has no contextRef. Only a context whose id is also
                // empty can then match.
                String contextRef = "";
                while (andChildNodesEnum.MoveNext())
                {
                    XdmNode node = (XdmNode)andChildNodesEnum.Current;
                    if (node.NodeType == XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }

                // Contexts are looked up only among direct children of the dynamic context item.
                // That item must be the instance root for any match to be found.
                IEnumerator andChildNodesEnum2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (andChildNodesEnum2.MoveNext())
                {
                    XdmNode node2 = (XdmNode)andChildNodesEnum2.Current;
                    IEnumerator andChildNodesEnum3 = node2.EnumerateAxis(XdmAxis.Attribute);
                    while (andChildNodesEnum3.MoveNext())
                    {
                        XdmNode node3 = (XdmNode)andChildNodesEnum3.Current;

                        if (node3.NodeName.LocalName.Equals("id") && node3.StringValue == contextRef)
                        {
                            result = node2;
                            // This break leaves only the attribute loop, and the scan over
                            // contexts continues. If several contexts share the id, the last one
                            // is kept.
                            break;
                        }
                    }
                }
                // Holds null when no context id equals the contextRef.
                return result;
            }
            else return XdmEmptySequence.Instance;

        }
    }

    /// <summary>
    /// unit(fact)
    /// </summary>
    public class UnitXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// unit(fact)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "unit"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new UnitXfiCall(); }

    }

    /// <summary>
    /// function class
    /// </summary>
    public class UnitXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Starts as a node wrapping a null NodeInfo. That node is what comes back when no unit
            // id matches.
            XdmNode result = new XdmNode((XPathParser.Hej.om.NodeInfo)null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                // Same lookup as for context: the unitRef attribute by local name, first
                // occurrence.
                IEnumerator andChildNodesEnum = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
                String contextRef = "";
                while (andChildNodesEnum.MoveNext())
                {
                    XdmNode node = (XdmNode)andChildNodesEnum.Current;
                    if (node.NodeType == XmlNodeType.Attribute && node.NodeName.LocalName.Equals("unitRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }

                // Units are searched only as direct children of the context item, so that item
                // must be the instance root.
                IEnumerator andChildNodesEnum2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));
                while (andChildNodesEnum2.MoveNext())
                {
                    XdmNode node2 = (XdmNode)andChildNodesEnum2.Current;
                    IEnumerator andChildNodesEnum3 = node2.EnumerateAxis(XdmAxis.Attribute);
                    while (andChildNodesEnum3.MoveNext())
                    {
                        XdmNode node3 = (XdmNode)andChildNodesEnum3.Current;

                        if (node3.NodeName.LocalName.Equals("id") && node3.StringValue == contextRef)
                        {
                            result = node2;
                            // Only the attribute loop is left. With duplicate unit ids, the last
                            // matching unit is kept.
                            break;
                        }
                    }
                }
                return result;
            }
            else return XdmEmptySequence.Instance;

        }
    }

    /// <summary>
    /// unit-numerator(unit)
    /// </summary>
    public class UnitNumeratorXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// unit-numerator(unit)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "unit-numerator"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new UnitNumeratorXfiCall(); }

    }

    /// <summary>
    /// function class
    /// </summary>
    public class UnitNumeratorXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = new XdmNode((XPathParser.Hej.om.NodeInfo)null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is taken to be a unit element.
                XdmNode unit = (XdmNode)arguments[0];

                // A unit with a direct measure child is simple. Its first measure is returned at
                // once, so the divide branch is never reached for it.
                IEnumerator andChildNodesEnum1 = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                while (andChildNodesEnum1.MoveNext())
                {
                    return (XdmNode)andChildNodesEnum1.Current;
                }


                // For a divide unit, every measure under unitNumerator is visited and the last one
                // is kept. For example, numerator measures A then B give B.
                IEnumerator andChildNodesEnum2 = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
                while (andChildNodesEnum2.MoveNext())
                {
                    IEnumerator andChildNodesEnum3 = ((XdmNode)andChildNodesEnum2.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitNumerator"));
                    while (andChildNodesEnum3.MoveNext())
                    {
                        IEnumerator andChildNodesEnum4 = ((XdmNode)andChildNodesEnum3.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                        while (andChildNodesEnum4.MoveNext())
                        {
                            result = (XdmNode)andChildNodesEnum4.Current;
                        }
                    }
                }
                // With neither measure nor divide children, the null-wrapping node from the start
                // is returned.
                return result;
            }
            else return XdmEmptySequence.Instance;

        }
    }

    /// <summary>
    /// unit-denominator(unit)
    /// </summary>
    public class UnitDenominatorXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// unit-denominator(unit)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "unit-denominator"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new UnitDenominatorXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class UnitDenominatorXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = new XdmNode((XPathParser.Hej.om.NodeInfo)null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode unit = (XdmNode)arguments[0];

                // A simple unit, one with a direct measure child, has no denominator, so the
                // result is the empty sequence.
                IEnumerator andChildNodesEnum1 = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                while (andChildNodesEnum1.MoveNext())
                {
                    return XdmEmptySequence.Instance;
                }


                // For a divide unit, every measure under unitDenominator is visited and the last
                // one is kept.
                IEnumerator andChildNodesEnum2 = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
                while (andChildNodesEnum2.MoveNext())
                {
                    IEnumerator andChildNodesEnum3 = ((XdmNode)andChildNodesEnum2.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitDenominator"));
                    while (andChildNodesEnum3.MoveNext())
                    {
                        IEnumerator andChildNodesEnum4 = ((XdmNode)andChildNodesEnum3.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                        while (andChildNodesEnum4.MoveNext())
                        {
                            result = (XdmNode)andChildNodesEnum4.Current;
                        }
                    }
                }
                // With neither measure nor divide children, the null-wrapping node from the start
                // is returned.
                return result;
            }
            else return XdmEmptySequence.Instance;

        }
    }

    /// <summary>
    /// measure-name(measure)
    /// </summary>
    public class MeasureNameXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// measure-name(measure)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "measure-name"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum function argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new MeasureNameXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class MeasureNameXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is taken to be a measure element.
                XdmNode measure = (XdmNode)arguments[0];

                // The string value is the element's text, often a prefixed name such as
                // "iso4217:USD". Its prefix is resolved against the element's in-scope namespaces.
                XPathSelector selector = XPath2Processor.Instance.Processor.NewXPathCompiler().Compile("resolve-QName(normalize-space(.), .)").Load();
                selector.ContextItem = measure;
                return selector.Evaluate();
            }
            else return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// period(fact)
    /// </summary>
    public class PeriodXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// period(fact)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "period"); } }

        /// <summary>
        /// minimum action argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new PeriodXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class PeriodXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The contextRef is read as in context: by local name, first occurrence.
                IEnumerator andChildNodesEnum = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
                String contextRef = "";
                while (andChildNodesEnum.MoveNext())
                {
                    XdmNode node = (XdmNode)andChildNodesEnum.Current;
                    if (node.NodeType == XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }

                // Contexts are searched as direct children of the context item, which must be the
                // instance root.
                IEnumerator andChildNodesEnum2 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (andChildNodesEnum2.MoveNext())
                {
                    XdmNode node2 = (XdmNode)andChildNodesEnum2.Current;
                    IEnumerator andChildNodesEnum3 = node2.EnumerateAxis(XdmAxis.Attribute);
                    while (andChildNodesEnum3.MoveNext())
                    {
                        XdmNode node3 = (XdmNode)andChildNodesEnum3.Current;
                        if (node3.NodeName.LocalName.Equals("id") && node3.StringValue == contextRef)
                        {
                            // Only the first period child of a matching context is taken. The
                            // outer loops keep going, so with duplicate context ids the last
                            // match's period wins.
                            IEnumerator andChildNodesEnum4 = node2.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
                            while (andChildNodesEnum4.MoveNext())
                            {
                                result = (XdmNode)andChildNodesEnum4.Current;
                                break;
                            }
                        }
                    }
                }
                // When no context or period is found, the result is the empty sequence rather than
                // null.
                if (result != null)
                    return result;
                else
                    return XdmEmptySequence.Instance;
            }
            else return XdmEmptySequence.Instance;

        }
    }

    /// <summary>
    /// context-period(context)
    /// </summary>
    public class ContextPeriodXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// context-period(context)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "context-period"); } }

        /// <summary>
        /// minimum function argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new ContextPeriodXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class ContextPeriodXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = new XdmNode((XPathParser.Hej.om.NodeInfo)null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is taken to be a context element. Only its own children are
                // searched.
                XdmNode context1 = (XdmNode)arguments[0];
                XdmNode context2 = (XdmNode)context.ContextItem;

                // The first period child is returned. Without one, the null-wrapping node from the
                // start comes back.
                IEnumerator andChildNodesEnum = context1.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
                while (andChildNodesEnum.MoveNext())
                {
                    result = (XdmNode)andChildNodesEnum.Current;
                    break;
                }

                return result;
            }
            else return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// is-start-end-period(period)
    /// </summary>
    public class IsStartEndPeriodXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// is-start-end-period(period)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "is-start-end-period"); } }

        /// <summary>
        /// minimum action argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// action argument
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new IsStartEndPeriodXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class IsStartEndPeriodXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {

            // Defaults to false, so a period with none of the expected children gives false rather
            // than the empty sequence.
            Boolean result = false;

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is taken to be a period element.
                XdmNode period = (XdmNode)arguments[0];
                IEnumerator andChildNodesEnum1 =
                            period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate"));
                IEnumerator andChildNodesEnum2 =
                            period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate"));
                // Both startDate and endDate children are required. Because && short-circuits,
                // endDate is only probed when startDate exists. A period holding only an instant
                // gives false.
                if (andChildNodesEnum1.MoveNext() == true && andChildNodesEnum2.MoveNext() == true)
                {
                    result = true;
                }

                return new XdmAtomicValue(result);
            }
            else return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// is-forever-period(period)
    /// </summary>
    public class IsForeverPeriodXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// is-forever-period(period)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "is-forever-period"); } }

        /// <summary>
        /// minimum action argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new IsForeverPeriodXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class IsForeverPeriodXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Defaults to false, so any period without a forever child gives false.
            Boolean result = false;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode period = (XdmNode)arguments[0];
                IEnumerator andChildNodesEnum =
                    period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever"));
                // Only the presence of a forever child is checked, not its content.
                if (andChildNodesEnum.MoveNext() == true)
                {
                    result = true;
                }

                return new XdmAtomicValue(result);
            }
            else return XdmEmptySequence.Instance;
        }
    }

    /// <summary>
    /// is-duration-period(period)
    /// </summary>
    public class IsDurationPeriodXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// is-duration-period(period)
        /// </summary>
        public override QName FunctionName { get { return new QName("http://www.xbrl.org/2008/function/instance", "is-duration-period"); } }

        /// <summary>
        /// minimum action argument
        /// </summary>
        public override int MinimumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// maximum action argument
        /// </summary>
        public override int MaximumNumberOfArguments { get { return 1; } }

        /// <summary>
        /// function's argument pattern
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes { get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; } }

        /// <summary>
        /// function result type
        /// </summary>
        /// <returns>result type</returns>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        /// <summary>
        /// function definition made
        /// </summary>
        public override Boolean TrustResultType { get { return true; } }

        /// <summary>
        /// function outer call return
        /// </summary>
        /// <returns>result by call function</returns>
        public override ExtensionFunctionCall MakeFunctionCall() { return new IsDurationPeriodXfiCall(); }
    }

    /// <summary>
    /// function class
    /// </summary>
    public class IsDurationPeriodXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// value call function
        /// </summary>
        /// <param name="arguments">argument</param>
        /// <param name="context">context</param>
        /// <returns>result object</returns>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Defaults to false, so an instant period gives false.
            Boolean result = false;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode period = (XdmNode)arguments[0];

                IEnumerator andChildNodesEnum1 =
                            period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate"));
                IEnumerator andChildNodesEnum2 =
                            period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate"));
                IEnumerator andChildNodesEnum3 =
                            period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever"));

                // True for a start-end period or a forever period. A period with only startDate or
                // only endDate gives false.
                if ((andChildNodesEnum1.MoveNext() == true && andChildNodesEnum2.MoveNext() == true) || (andChildNodesEnum3.MoveNext() == true))
                {
                    result = true;
                }

                return new XdmAtomicValue(result);
            }
            else return XdmEmptySequence.Instance;
        }
    }
}
