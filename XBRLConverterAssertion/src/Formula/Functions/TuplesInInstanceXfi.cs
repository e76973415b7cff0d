/*
 * Defines an extension function that returns the tuples directly under an instance element. These
 * are child elements that lack an unqualified contextRef attribute and whose namespace is neither
 * the instance nor the link namespace. The definition supplies the name, arity and types, and
 * MakeFunctionCall returns the call object that runs this filter over the children.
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
	public class TuplesInInstanceXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "tuples-in-instance");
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
			return new TuplesInInstanceXfiCall();
		}
	}
	public class TuplesInInstanceXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			if (arguments.Any())
			{
				IEnumerator nextResultNodes = ((XdmNode) arguments[0]).EnumerateAxis(XdmAxis.Child);
				List<XdmNode> XdmNodes = new List<XdmNode>();
				while(nextResultNodes.MoveNext())
				{
					// Contexts and units carry no contextRef but sit in the instance namespace,
					// and link-namespace elements fail the last test, so all of these are dropped.
					// A custom-namespace element without contextRef is kept.
					var nextResultNode = (XdmNode)nextResultNodes.Current;
					if(nextResultNode.NodeType == XmlNodeType.Element && !nextResultNode.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext() && 
					!nextResultNode.NodeName.ToXmlQualifiedName().Namespace.Equals(Namespaces.XbrlInstanceNamespace) && !nextResultNode.NodeName.ToXmlQualifiedName().Namespace.Equals(Namespaces.XbrlLinkNameSpace))
					{
						XdmNodes.Add(nextResultNode);

					}
				}
				// When nothing matches, an empty value is returned rather than an error.
				return new XdmValue(XdmNodes);

			}
			return XdmEmptySequence.Instance;
		}
	}
}
