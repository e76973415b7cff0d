/*
 * Resolves XBRL scenario elements through two extension functions. For a fact, scenario reads the
 * fact's contextRef and looks the context up in the context map of DTS.InstanceXbrlDoc. When that
 * map gives nothing, it scans the instance's context elements by id, and the Processor is used
 * only to build a node tree for that scan. context-scenario instead starts from a context element
 * and searches its descendants directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XPathParser.Api;
using XBRLConverter.Assertion.Formula.Functions;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion;
using System.Xml;
using XPathParser.Hej.om;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class ScenarioXfi : ExtensionFunctionDefinition
	{
		/// <summary>
		/// Passed on to each call object created by MakeFunctionCall, and read only when a call
		/// runs.
		/// </summary>
		public DTS DTS { get; set; }
		public Processor Processor { get; set; }
		public ScenarioXfi(DTS dts, Processor processor)
		{
			DTS = dts;
			Processor = processor;
		}

		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "scenario");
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
			return new ScenarioXfiCall(DTS, Processor);
		}
	}
	public class ScenarioXfiCall : ExtensionFunctionCall
	{
		public DTS DTS { get; set; }
		public Processor Processor { get; set; }
		public ScenarioXfiCall(DTS dts, Processor processor) 
		{
			DTS = dts;
			Processor = processor;
		}
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			// Stays null when nothing matches, giving an empty sequence.
			XdmNode? finalNode = null;
			if (arguments.Any())
			{
				// The first attribute whose local name is contextRef, in any namespace, supplies
				// the context id.
				IEnumerator childNodes = ((XdmNode)arguments[0]).EnumerateAxis(XdmAxis.Attribute);
				String contextRef = "";
				while (childNodes.MoveNext()) {
					XdmNode childNode = (XdmNode)childNodes.Current;
					if (childNode.NodeType == System.Xml.XmlNodeType.Attribute && childNode.NodeName.LocalName.Equals("contextRef"))
					{	
						contextRef = childNode.StringValue;
						break;
					}
					
				}
				XdmNode? refNode = null;
				// The null-conditional skips the lookup when the context map is null, which leaves
				// refNode null so that the document scan below runs.
				DTS.InstanceXbrlDoc!.ContextsXdmNode?.TryGetValue(contextRef, out refNode);
				if (refNode != null)
				{
					// Only the first scenario descendant of the matched context is taken.
					IEnumerator nextResultNodes = refNode.EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "scenario"));
					while (nextResultNodes.MoveNext())
					{
						finalNode = (XdmNode)nextResultNodes.Current;
						break;
					}
				}
				else
				{
					var thisX = DTS.InstanceXbrlDoc!.ThisXdmNode;
					if (thisX == null)
					{
						// The built tree is not stored back, so this conversion repeats on every
						// call while ThisXdmNode is null.
						var x = DTS.InstanceXbrlDoc.ThisXDocument.Root.GetXmlNode();
						thisX = Processor.NewDocumentBuilder().Build(x);
					}
					// GetFirst picks a node from the document's children to act as the instance
					// root. Only its direct context children in the instance namespace are
					// examined.
					IEnumerator contexts = (thisX.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>()).EnumerateAxis(XdmAxis.Child, new QName(Namespaces.XbrlInstanceNamespace, "context"));
					bool foundFlag = false;
					while (contexts.MoveNext())
					{
						XdmNode context1 = (XdmNode)contexts.Current;
						IEnumerator context1Values = context1.EnumerateAxis(XdmAxis.Attribute);
						while (context1Values.MoveNext())
						{
							var node = (XdmNode)context1Values.Current;
							// A context matches when its id attribute equals contextRef exactly,
							// compared as ordinal strings.
							if(node.NodeName.LocalName.Equals("id") && node.StringValue == contextRef)
							{
								IEnumerator nextResultNodes = context1.EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "scenario"));
								while (nextResultNodes.MoveNext())
								{
									finalNode = (XdmNode)nextResultNodes.Current;
									foundFlag = true;
									break;
								}	
								break;
							}
							if(foundFlag)
							{
								break;
							}
						}
					}
				}	
				// A null result, whether from no context or no scenario, becomes the empty
				// sequence.
				return finalNode ?? (XdmValue)XdmEmptySequence.Instance;
			}
			return XdmEmptySequence.Instance;
		}
	}
	
	
	public class ContextScenarioXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "context-scenario");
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
			return new ContextScenarioXfiCall();
		}
	}
	public class ContextScenarioXfiCall : ExtensionFunctionCall
	{

		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			XdmNode finalNode = new XdmNode(null);
			if (arguments.Any())
			{
				// Every scenario descendant is visited and the last one is kept. With none, the
				// node created before the loop is returned unchanged.
				IEnumerator nextResultNodes = ((XdmNode) arguments[0]).EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "scenario"));
				while (nextResultNodes.MoveNext())
				{
					finalNode = (XdmNode)nextResultNodes.Current;

				}
				return finalNode;
			}
			return XdmEmptySequence.Instance;
		}
	}
}
