/*
 * Registers an extension function that takes one element, walks its direct children and returns,
 * in document order, those elements that carry an unqualified contextRef attribute. The definition
 * fixes the name, the single argument and an element-sequence result, and MakeFunctionCall returns
 * a fresh call object that does the filtering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XPathParser.Api;
using XBRLConverter.Assertion.Utilities;
using System.Xml;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class ItemsInInstanceXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "items-in-instance");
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
			return new ItemsInInstanceXfiCall();
		}
	}
	public class ItemsInInstanceXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			if (arguments.Any())
			{
				// Only the child axis is read, so items nested inside tuples below the argument
				// are not returned.
				IEnumerator nextResultNodes = ((XdmNode) arguments[0]).EnumerateAxis(XdmAxis.Child);
				List<XdmNode> XdmNodes = new List<XdmNode>();
				while(nextResultNodes.MoveNext())
				{
					// Text and other non-element children fail the NodeType test below and are
					// skipped.
					var nextResultNode = (XdmNode)nextResultNodes.Current;
					// The attribute is looked up with no namespace, as contextRef is
					// unqualified on items.
					if(nextResultNode.NodeType == XmlNodeType.Element && nextResultNode.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
					{
						XdmNodes.Add(nextResultNode);

					}
				}
				// With no matching children the list is empty, and an empty value results.
				return new XdmValue(XdmNodes);

			}
			return XdmEmptySequence.Instance;
		}
	}
}
