/*
 * Provides XBRL instance functions for an XPath engine, each built from two classes. An
 * ExtensionFunctionDefinition names the function in the xfi instance namespace, fixes its arity at
 * one argument, declares an optional element argument and the result type, and builds the call
 * object. The matching ExtensionFunctionCall does the work in Call, using the argument values and
 * a DynamicContext. Every Call returns the empty sequence when no argument or an empty one is
 * passed. The period functions read children of the argument, while the entity and identifier
 * functions either follow a fact's contextRef to the matching context under the context item, or
 * take the argument as the context or entity itself.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Schema;

using XPathParser.Api;
using System.Xml.XPath;
using XPathParser.Hej.om;
using System.Runtime.CompilerServices;

using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Functions
{
    /// <summary>
    /// xfi:is-instant-period
    /// </summary>
    public class IsInstantPeriodXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Together with the namespace URI, this QName is the name an XPath expression must use. A
        /// new QName is built on each read.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "is-instant-period");
            }
        }


        /// <summary>
        /// Minimum and maximum are both 1, so the function takes exactly one argument. The same
        /// holds for every definition in this set.
        /// </summary>
        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// One entry per argument: an element node with occurrence '?', meaning zero or one. An
        /// empty sequence is therefore valid input, and Call answers it with the empty sequence.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// The result is an optional xs:boolean. This covers the boolean returned for a present
        /// argument and the empty sequence returned for an absent one. The argument types passed in
        /// are not consulted.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        /// <summary>
        /// Reports true for the declared result type, as every definition here does.
        /// </summary>
        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A fresh call object is made per request. The call class has no fields, so instances are
        /// interchangeable.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IsInstantPeriodXfiCall();
        }

    }


    /// <summary>
    /// whether the context of its argument contains an instant period.
    /// </summary>
    public class IsInstantPeriodXfiCall : ExtensionFunctionCall
    {

        /// <summary>
        /// Nothing to set up; all input arrives through Call.
        /// </summary>
        public IsInstantPeriodXfiCall()
        {
        }

        /// <summary>
        /// An empty first argument returns the empty sequence before any cast is tried.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Defaults to false, so a non-empty argument with no matching child yields false
            // rather than an empty result.
            bool isInstantPeriod = false;

            // Any() guards against a zero-length array before index 0 is read, and Empty catches a
            // passed empty sequence.
            if (arguments.Any() && !arguments[0].Empty)
            {
                // The cast relies on the single item being a node, as the element? argument type
                // declares.
                XdmNode context_object = (XdmNode)arguments[0];

                // childノードからのperiodを取得
                IEnumerator period_list = context_object.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));
                // Only the existence of a first match matters. The search covers the argument's
                // direct children named xbrli:instant, so the period element itself is what is
                // inspected. Example: a period with an instant child gives true, and one with
                // startDate and endDate children gives false.
                if (period_list.MoveNext())
                {
                    isInstantPeriod = true;
                }

                // When the argument is non-empty, the result is always a boolean, matching
                // the xs:boolean? result type.
                return new XdmAtomicValue(isInstantPeriod);
            }

            // Reached when there is no argument or it is empty, which fits the '?' on the result
            // type.
            return XdmEmptySequence.Instance;
        }

    }








    /// <summary>
    /// xfi:period-start
    /// </summary>
    public class PeriodStartXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named period-start in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "period-start");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The argument is an optional element; for empty input, Call returns the empty sequence.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Declares any item, zero or one. This is wider than the date value actually produced, so
        /// both a date and the empty sequence fit.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each request gets a new, stateless PeriodStartXfiCall.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodStartXfiCall();
        }

    }


    /// <summary>
    /// returns the start date of the duration of the context of its argument. 
    /// </summary>
    public class PeriodStartXfiCall : ExtensionFunctionCall
    {

        public PeriodStartXfiCall()
        {
        }
        /// <summary>
        /// An empty first argument returns the empty sequence before any cast is tried.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null only if the loop finds neither a startDate nor an instant child, and that
            // case raises the error below.
            string start_date = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // childノードからのperiodを取得
                IEnumerator period_list = context_object.EnumerateAxis(XdmAxis.Child);
                // Children are walked in document order. Non-element children such as text or
                // comments are skipped by the element test.
                while (period_list.MoveNext())
                {
                    XdmNode node = (XdmNode)period_list.Current;

                    if (node.NodeType == XmlNodeType.Element)
                    {
                        string localName = node.NodeName.LocalName;

                        // Only local names are compared, so the child's namespace is not checked.
                        // An instant counts as its own start, and the break makes the first
                        // qualifying child win. Example: for children startDate then endDate, the
                        // startDate text is taken.
                        if (localName.Equals("startDate") || localName.Equals("instant"))
                        {
                            start_date = node.StringValue;
                            break;
                        }
                    }
                }

                // With no startDate or instant child, for example a period holding only a forever
                // element, the function raises xfie:PeriodIsForever instead of returning empty.
                if (start_date == null)
                {
                    throw new XfiException("error xfie:PeriodIsForever");
                }

                // Starts as the empty sequence, so text that does not parse yields an empty result
                // rather than an error.
                XdmValue result = XdmEmptySequence.Instance;

                // The string is checked with DateTime.TryParse, which uses the current culture
                // rather than XML Schema date rules. When parsing fails, result stays empty.
                if (DateTime.TryParse(start_date, out var date))
                {
                    // Only reached when parsing succeeded; the DateTime is wrapped as an atomic
                    // value.
                    result = new XdmAtomicValue(date);
                }

                return result;
            }

            // No argument, or an empty one.
            return XdmEmptySequence.Instance;
        }

    }




    /// <summary>
    /// xfi:period-end
    /// </summary>
    public class PeriodEndXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named period-end in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "period-end");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Same optional element argument as the other period functions.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Any item, zero or one, which covers both the date value and the empty result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new, stateless PeriodEndXfiCall.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodEndXfiCall();
        }

    }


    /// <summary>
    /// returns the end date of the duration of the context of its argument.
    /// </summary>
    public class PeriodEndXfiCall : ExtensionFunctionCall
    {

        public PeriodEndXfiCall()
        {
        }
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null unless an endDate or instant child is found. Null leads to the
            // xfie:PeriodIsForever error below.
            string end_date = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // childノードからのperiodを取得
                IEnumerator period_list = context_object.EnumerateAxis(XdmAxis.Child);
                // Follows the same steps as PeriodStartXfiCall.Call, except for which local name
                // is accepted.
                while (period_list.MoveNext())
                {
                    XdmNode node = (XdmNode)period_list.Current;

                    if (node.NodeType == XmlNodeType.Element)
                    {
                        string localName = node.NodeName.LocalName;

                        // An instant period's end is its instant, so both names qualify, and the
                        // first in document order wins. Example: for children startDate then
                        // endDate, startDate fails the test and the endDate text is taken.
                        if (localName.Equals("endDate") || localName.Equals("instant"))
                        {
                            end_date = node.StringValue;
                            break;
                        }
                    }
                }

                // Uses the same error code as period-start when neither child exists.
                if (end_date == null)
                {
                    throw new XfiException("error xfie:PeriodIsForever");
                }

                XdmValue result = XdmEmptySequence.Instance;

                // DateTime.TryParse uses the current culture rather than XML Schema rules. A
                // failed parse leaves result as the empty sequence.
                if (DateTime.TryParse(end_date, out var date))
                {
                    result = new XdmAtomicValue(date);
                }

                return result;
            }

            return XdmEmptySequence.Instance;
        }

    }




    /// <summary>
    /// xfi:period-instant
    /// </summary>
    public class PeriodInstantXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named period-instant in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "period-instant");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Optional element argument; the direct children of the period element are what Call
        /// searches.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Any item, zero or one, which covers the date value or the empty result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new, stateless PeriodInstantXfiCall.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodInstantXfiCall();
        }

    }



    /// <summary>
    /// returns the date of the instant of the context of its argument
    /// </summary>
    public class PeriodInstantXfiCall : ExtensionFunctionCall
    {

        public PeriodInstantXfiCall()
        {
        }

        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Stays null when the argument has no xbrli:instant child.
            string instant_date = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // childノードからのperiodを取得
                // returns the date of instant period of its argument's xbrldi:context. 
                // It raises an error if the argument's period is not an instant period.
                IEnumerator period_list = context_object.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant")) ??
                                            throw new XfiException("error xfie:PeriodIsNotInstant");
                // The break after the first node means at most one value is read. Only the string
                // value of the first xbrli:instant child is used.
                while (period_list.MoveNext())
                {
                    XdmNode node = (XdmNode)period_list.Current;
                    instant_date = node.StringValue;
                    break;
                }


                // The default result, used when the text is missing or does not parse.
                XdmValue result = XdmEmptySequence.Instance;

                // TryParse on a null string returns false, so a context without an instant leaves
                // result empty.
                if (DateTime.TryParse(instant_date, out var date))
                {
                    // Only reached when TryParse succeeded.
                    result = new XdmAtomicValue(date);
                }

                return result;
            }

            return XdmEmptySequence.Instance;
        }

    }





    /// <summary>
    /// xfi:entity
    /// </summary>
    public class EntityXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named entity in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "entity");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The element argument is read as a fact that carries a contextRef attribute.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional element result: the xbrli:entity that was found, or empty.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new, stateless EntityXfiCall.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityXfiCall();
        }

    }


    /// <summary>
    /// returns the entity of its argument.
    /// </summary>
    public class EntityXfiCall : ExtensionFunctionCall
    {

        public EntityXfiCall()
        {
        }

        /// <summary>
        /// The result starts as null. The empty sequence is returned when no
        /// context matches.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Null until a context whose id equals the fact's contextRef yields an entity child.
            XdmNode entity = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is treated as a fact, not as a context.
                XdmNode context_object = (XdmNode)arguments[0];

                // contextRefを取得
                IEnumerator attribute_contextRef_list = context_object.EnumerateAxis(XdmAxis.Attribute);
                // Defaults to the empty string. A fact without contextRef can therefore only match
                // a context whose id is also empty.
                string contextRef = "";
                while (attribute_contextRef_list.MoveNext())
                {
                    XdmNode node = (XdmNode)attribute_contextRef_list.Current;

                    // Matched by local name in any namespace; the first contextRef attribute is
                    // used.
                    if (node.NodeType == XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }

                // contextノードから取得
                IEnumerator context_list = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                // Contexts are looked up among the direct children of the dynamic context item,
                // which is cast to a node. That item is expected to hold the xbrli:context
                // elements. Example: a fact with contextRef C1 and a context child with id C1
                // leads to that context's entity.
                while (context_list.MoveNext())
                {
                    XdmNode node_context = (XdmNode)context_list.Current;

                    // contextRefとidが一致するか
                    IEnumerator context_id_list = node_context.EnumerateAxis(XdmAxis.Attribute);
                    // Every attribute of the context is checked. Only one named id whose value
                    // equals contextRef counts, compared as exact strings.
                    while (context_id_list.MoveNext())
                    {
                        XdmNode node_id = (XdmNode)context_id_list.Current;
                        if (node_id.NodeName.LocalName.Equals("id") && node_id.StringValue == contextRef)
                        {
                            // contextRefと一致したら、同じcontext内のentityを返す
                            IEnumerator entity_list = node_context.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                            // Only the first xbrli:entity child is kept.
                            while (entity_list.MoveNext())
                            {
                                entity = (XdmNode)entity_list.Current;
                                break;
                            }

                            // This break leaves only the attribute loop. The loop over contexts
                            // goes on, so a later context with the same id would replace the
                            // entity found here.
                            break;
                        }
                    }
                }


                // The cast to XdmValue lets the null-coalescing operator fall back to the empty
                // sequence when nothing matched.
                return (XdmValue)entity ?? XdmEmptySequence.Instance;
            }

            // No argument, or an empty one.
            return XdmEmptySequence.Instance;
        }

    }



    /// <summary>
    /// xfi:context-entity
    /// </summary>
    public class ContextEntityXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named context-entity in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "context-entity");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The element argument is expected to be an xbrli:context itself.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional element result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextEntityXfiCall();
        }

    }


    /// <summary>
    /// returns the entity of the xbrl context of its argument.
    /// </summary>
    public class ContextEntityXfiCall : ExtensionFunctionCall
    {

        public ContextEntityXfiCall()
        {
        }
        /// <summary>
        /// Unlike EntityXfiCall, the argument itself is taken as the xbrli:context. No
        /// contextRef lookup is done.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Starts as a node wrapped around null rather than as null. That node is what gets
            // returned when nothing matches.
            XdmNode entity = new XdmNode(null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // contextノードから取得
                IEnumerator context_list = new[] { context_object }.Where(n => new QName("http://www.xbrl.org/2003/instance", "context").Equals(n.NodeName)).GetEnumerator();
                // The enumerator runs over a one-element array filtered to nodes named
                // xbrli:context. It yields the argument once if it is a context and nothing
                // otherwise; in the latter case the null-wrapped node from above is returned.
                while (context_list.MoveNext())
                {
                    XdmNode node_context = (XdmNode)context_list.Current;

                    // entityを取得
                    IEnumerator entity_list = node_context.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                    // The inner break keeps only the first entity of each context. The outer loop
                    // does not stop, so the entity of the last context visited is the one returned.
                    while (entity_list.MoveNext())
                    {
                        entity = (XdmNode)entity_list.Current;
                        break;
                    }
                }


                // Returned as is, with no fallback to the empty sequence, unlike EntityXfiCall.
                return entity;
            }

            // No argument, or an empty one.
            return XdmEmptySequence.Instance;
        }

    }









    /// <summary>
    /// xfi:identifier
    /// </summary>
    public class IdentifierXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named identifier in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "identifier");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The element argument is read as a fact with a contextRef attribute, as in EntityXfi.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional element result: the identifier element, or empty.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierXfiCall();
        }

    }


    /// <summary>
    /// returns the xbrli:identifier element of the entity of its argument. 
    /// </summary>
    public class IdentifierXfiCall : ExtensionFunctionCall
    {

        public IdentifierXfiCall()
        {
        }
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Null until a matching context yields an identifier. On return, null becomes the
            // empty sequence.
            XdmNode identifier = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                // As in EntityXfiCall, the argument is a fact whose contextRef selects the
                // context.
                XdmNode context_object = (XdmNode)arguments[0];

                // contextRefを取得
                IEnumerator attribute_contextRef_list = context_object.EnumerateAxis(XdmAxis.Attribute);
                // Empty-string default: a fact with no contextRef matches only a context whose id
                // is empty.
                string contextRef = "";
                while (attribute_contextRef_list.MoveNext())
                {
                    XdmNode node = (XdmNode)attribute_contextRef_list.Current;

                    // Tested by local name only; the first contextRef attribute wins.
                    if (node.NodeType == XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }

                // contextノードから取得
                IEnumerator context_list = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                // Searches the direct xbrli:context children of the dynamic context item, which is
                // cast to a node.
                while (context_list.MoveNext())
                {
                    XdmNode node_context = (XdmNode)context_list.Current;

                    // contextRefとidが一致するか
                    IEnumerator context_id_list = node_context.EnumerateAxis(XdmAxis.Attribute);
                    while (context_id_list.MoveNext())
                    {
                        XdmNode node_id = (XdmNode)context_id_list.Current;
                        // The id and contextRef strings must match exactly.
                        if (node_id.NodeName.LocalName.Equals("id") && node_id.StringValue == contextRef)
                        {
                            // contextRefと一致したら、同じcontext内のidentifierを返す
                            IEnumerator identifier_list = node_context.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                            // Uses the Descendant axis, so the identifier inside the context's
                            // entity is reached without naming that level. The first one in
                            // document order is kept.
                            while (identifier_list.MoveNext())
                            {
                                identifier = (XdmNode)identifier_list.Current;
                                break;
                            }

                            // Exits only the attribute loop. Later contexts are still scanned, and
                            // a later id match would overwrite identifier.
                            break;
                        }
                    }
                }


                // Falls back to the empty sequence when identifier is still null.
                return (XdmValue)identifier ?? XdmEmptySequence.Instance;
            }

            return XdmEmptySequence.Instance;
        }

    }







    /// <summary>
    /// xfi:context-identifier
    /// </summary>
    public class ContextIdentifierXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named context-identifier in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "context-identifier");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The element argument is expected to be an xbrli:context.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional element result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextIdentifierXfiCall();
        }

    }


    /// <summary>
    /// returns the xbrli:identifier element of the context of its argument.
    /// </summary>
    public class ContextIdentifierXfiCall : ExtensionFunctionCall
    {

        public ContextIdentifierXfiCall()
        {
        }
        /// <summary>
        /// The argument is taken as the xbrli:context, and for it the first
        /// identifier under its entity is taken.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Starts as a node wrapped around null. That node is what is returned when the
            // argument is not an xbrli:context.
            XdmNode identifier = new XdmNode(null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                var context_nodes = (XdmNode)arguments[0];

                // contextノードから取得
                IEnumerator context_list = new[] { context_nodes }.Where(n => new QName("http://www.xbrl.org/2003/instance", "context").Equals(n.NodeName)).GetEnumerator();
                // Runs at most once: the one-element array is filtered to the argument only if it
                // is named xbrli:context.
                while (context_list.MoveNext())
                {
                    XdmNode node_context = (XdmNode)context_list.Current;

                    // identifierを取得
                    IEnumerator identifier_list = node_context.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                    // Descendant axis, first match only. A context with no identifier below it
                    // leaves the null-wrapped node in place.
                    while (identifier_list.MoveNext())
                    {
                        identifier = (XdmNode)identifier_list.Current;
                        break;
                    }
                }


                // No fallback to the empty sequence, unlike IdentifierXfiCall.
                return identifier;
            }

            return XdmEmptySequence.Instance;
        }

    }




    /// <summary>
    /// xfi:entity-identifier
    /// </summary>
    public class EntityIdentifierXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named entity-identifier in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "entity-identifier");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The element argument is expected to be the entity element.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new, stateless EntityIdentifierXfiCall.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityIdentifierXfiCall();
        }

    }


    /// <summary>
    /// returns the identifier element of its argument's entity.
    /// </summary>
    public class EntityIdentifierXfiCall : ExtensionFunctionCall
    {

        public EntityIdentifierXfiCall()
        {
        }
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // The default returned when the argument has no xbrli:identifier child.
            XdmNode identifier = new XdmNode(null);

            if (arguments.Any() && !arguments[0].Empty)
            {
                // The argument is taken as the entity element itself, and only its direct children
                // are searched.
                XdmNode context_object = (XdmNode)arguments[0];

                // childノードからidentifierを取得
                IEnumerator identifier_list = context_object.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                // There is no break, so every matching child is visited and the last one in
                // document order is returned. Example: an entity with two identifier children
                // yields the second.
                while (identifier_list.MoveNext())
                {
                    identifier = (XdmNode)identifier_list.Current;
                }

                return identifier;
            }

            return XdmEmptySequence.Instance;
        }

    }





    /// <summary>
    /// xfi:identifier-value
    /// </summary>
    public class IdentifierValueXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named identifier-value in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "identifier-value");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Declared as an optional xs:string, which matches the string built from the argument.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierValueXfiCall();
        }

    }


    /// <summary>
    /// returns the content of the xbrli:identifier element of its argument.
    /// </summary>
    public class IdentifierValueXfiCall : ExtensionFunctionCall
    {

        public IdentifierValueXfiCall()
        {
        }
        /// <summary>
        /// Does no navigation: the argument is expected to be the identifier element itself.
        /// </summary>
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // StringValue is the XDM string value, the concatenated text content of the
                // element.
                return new XdmAtomicValue(context_object.StringValue);
            }

            // No argument, or an empty one.
            return XdmEmptySequence.Instance;
        }

    }





    /// <summary>
    /// xfi:identifier-scheme 
    /// </summary>
    public class IdentifierSchemeXfi : ExtensionFunctionDefinition
    {

        /// <summary>
        /// Named identifier-scheme in the xfi instance namespace.
        /// </summary>
        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "identifier-scheme");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional xs:string result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierSchemeXfiCall();
        }

    }


    /// <summary>
    /// returns the scheme value of the @scheme attribute of the xbrli:entity element of the entity of its argument.
    /// 引数の要素の@scheme属性の値を返す。
    /// </summary>
    public class IdentifierSchemeXfiCall : ExtensionFunctionCall
    {

        public IdentifierSchemeXfiCall()
        {
        }
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            // Null unless an attribute named scheme is present.
            string scheme = null;

            if (arguments.Any() && !arguments[0].Empty)
            {
                XdmNode context_object = (XdmNode)arguments[0];

                // 属性からschemeを直接取得
                IEnumerator scheme_list = context_object.EnumerateAxis(XdmAxis.Attribute);
                // All attributes are visited with no break. If several have the local name scheme,
                // in any namespace, the last one wins.
                while (scheme_list.MoveNext())
                {
                    XdmNode node = (XdmNode)scheme_list.Current;
                    if (node.NodeName.LocalName.Equals("scheme"))
                    {
                        scheme = node.StringValue;
                    }
                }


                // Returned even while scheme is null, in which case a null string is handed to
                // XdmAtomicValue instead of returning the empty sequence.
                return new XdmAtomicValue(scheme);
            }

            return XdmEmptySequence.Instance;
        }

    }







    /// <summary>
    /// xfi:segment 
    /// </summary>
    public class SegmentXfi : ExtensionFunctionDefinition
    {
        /// <summary>
        /// Held only to be passed to each SegmentXfiCall; the definition itself does not read it.
        /// </summary>
        public DTS DTS { get; set; }
        /// <summary>
        /// Like DTS, kept only for the call objects built by MakeFunctionCall.
        /// </summary>
        public Processor Processor { get; set; }

        /// <summary>
        /// Both values are stored as given, with no null check, so whatever is passed reaches every
        /// call object.
        /// </summary>
        public SegmentXfi(DTS dts, Processor processor)
        {
            DTS = dts;
            Processor = processor;
        }


        public override QName FunctionName
        {
            get
            {
                // Named segment in the xfi instance namespace.
                return new QName("http://www.xbrl.org/2008/function/instance", "segment");
            }
        }


        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }
        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// Optional element result.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Unlike the other definitions, the call object is built with this definition's current
        /// DTS and Processor. Both have public setters, so a change made after construction affects
        /// calls created later.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new SegmentXfiCall(DTS, Processor);
        }

    }


}
