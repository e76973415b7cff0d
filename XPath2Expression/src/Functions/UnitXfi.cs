/*
 * Defines an XPath extension function in the XBRL instance function namespace that takes at most
 * one element and returns the unit element that element points to. The definition class gives the
 * signature and creates a call object. The call reads the argument's unitRef attribute, then scans
 * the unit children of the context item for one whose id attribute matches. When no argument is
 * given or no unit matches, it returns the empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using XPathParser.Api;

namespace XPath2Expression.Functions
{
    public class UnitXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "unit");
        public override int MinimumNumberOfArguments => 1;
        public override int MaximumNumberOfArguments => 1;
        public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes) => new XdmSequenceType(XdmNodeKind.Element, '?');
        public override bool TrustResultType => true;
        public override ExtensionFunctionCall MakeFunctionCall() => new UnitXfiCall();
    }

    public class UnitXfiCall : ExtensionFunctionCall
    {
        public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments.Any() && !(arguments[0] is XdmEmptySequence))
            {
                IEnumerator enumerator;
                // Only the first unitRef attribute found is used, because the loop breaks on it.
                enumerator = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
                string unitRefId = "";
                while (enumerator.MoveNext()){
                    XdmNode e = (XdmNode)enumerator.Current;
                    if (e.NodeType == System.Xml.XmlNodeType.Attribute && e.NodeName.LocalName.Equals("unitRef"))
                    {
                        unitRefId = e.StringValue;
                        break;
                    }
                }
                // Units are looked for among the children of the dynamic context item, not of the
                // argument. That item must be a node holding the unit elements, or the cast
                // throws.
                enumerator = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));
                while (enumerator.MoveNext())
                {
                    XdmNode e = (XdmNode)enumerator.Current;
                    IEnumerator enumerator2;
                    enumerator2 = e.EnumerateAxis(XdmAxis.Attribute);
                    while (enumerator2.MoveNext())
                    {
                        XdmNode a = (XdmNode)enumerator2.Current;
                        // The breaks here leave only the attribute loop, and the outer loop goes
                        // on scanning units. So when several units share the id, the last one
                        // wins.
                        if (a.NodeName.LocalName.Equals("id") && a.StringValue == unitRefId)
                        {
                            IEnumerator enumerator3;
                            enumerator3 = e.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));
                            // A matching unit that has a nested unit child yields the first such
                            // child instead of itself.
                            if (!enumerator3.MoveNext())
                            {
                                result = e;
                                break;
                            }
                            else
                            {
                                result = (XdmNode)enumerator3.Current;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no argument, or an empty one, the call yields the empty sequence, not a node.
                return XdmEmptySequence.Instance;
            }
            // The result is still null here when no unit id matched.
            return result ?? (XdmValue)XdmEmptySequence.Instance;
        }
    }
}
