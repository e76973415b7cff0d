/*
 * Supplies an extension function that, given a tuple element, returns its direct child elements
 * lacking an unqualified contextRef attribute, in document order. The definition sets the name,
 * arity and types, and MakeFunctionCall returns the call object that walks the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XPathParser.Api;
using XBRLConverter.Assertion.Formula.Functions;
using XBRLConverter.Assertion.Utilities;
using System.Xml;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class TuplesInTupleXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "tuples-in-tuple");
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
				return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
			}
		}

		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			return new XdmSequenceType(XdmNodeKind.Element, '*');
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
			return new TuplesInTupleXfiCall();
		}
	}
	public class TuplesInTupleXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			if (arguments.Any())
			{
				XdmNode? xdmNode = (XdmNode)arguments[0];
				// Only direct children are scanned, so tuples nested two levels down are not
				// returned.
				IEnumerator nextResultNodes = xdmNode.EnumerateAxis(XdmAxis.Child);
				List<XdmNode> XdmNodes = new List<XdmNode>();
				while(nextResultNodes.MoveNext())
				{
					var nextResultNode = (XdmNode)nextResultNodes.Current;
					// No namespace test applies here, unlike tuples-in-instance: any child element
					// without contextRef counts as a tuple.
					if(nextResultNode.NodeType == XmlNodeType.Element && !nextResultNode.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
					{
						XdmNodes.Add(nextResultNode);

					}
				}
				return new XdmValue(XdmNodes);

			}
			// An empty argument array returns the empty sequence.
			return XdmEmptySequence.Instance;
		}
	}
}
