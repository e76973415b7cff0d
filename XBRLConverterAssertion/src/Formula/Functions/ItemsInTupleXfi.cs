/*
 * Provides an extension function that, given one tuple element, returns its direct child elements
 * that carry an unqualified contextRef attribute, keeping their order. The definition describes
 * the name, arity and types, and MakeFunctionCall returns a new call object holding the child
 * scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPathParser.Api;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class ItemsInTupleXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "items-in-tuple");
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
			return new ItemsInTupleXfiCall();
		}
	}
	public class ItemsInTupleXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			if (arguments.Any())
			{
				// The argument is cast straight to a node, so a value that is not an XdmNode makes
				// the cast throw.
				XdmNode? xdmNode = (XdmNode)arguments[0];
				IEnumerator nextResultNodes = xdmNode.EnumerateAxis(XdmAxis.Child);
				List<XdmNode> XdmNodes = new List<XdmNode>();
				while(nextResultNodes.MoveNext())
				{
					// Non-element children and child elements without contextRef are skipped.
					// Grandchildren are never visited, so items inside nested tuples are left out.
					var nextResultNode = (XdmNode)nextResultNodes.Current;
					// Attribute match is on the unqualified contextRef attribute, as it appears on
					// items.
					if(nextResultNode.NodeType == XmlNodeType.Element && nextResultNode.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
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
