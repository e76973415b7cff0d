/*
 * Finds XBRL segment elements three ways. SegmentXfiCall takes a fact, reads its contextRef
 * attribute and resolves the context through the context map of DTS.InstanceXbrlDoc. If that
 * fails, it scans the instance's context elements by id, using the Processor to build a node tree
 * only when none exists. EntitySegmentXfiCall reads the segment children of an entity element, and
 * ContextSegmentXfiCall searches the segment descendants of a context element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XPathParser.Api;
using XBRLConverter.Assertion.Formula.Functions;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class SegmentXfiCall : ExtensionFunctionCall
	{
		/// <summary>
		/// Both are set by the constructor. DTS supplies the context map and the instance document,
		/// and Processor builds a node tree for the fallback scan.
		/// </summary>
		public DTS DTS { get; set; }
		public Processor Processor { get; set; }
		public SegmentXfiCall(DTS dts, Processor processor) 
		{
			DTS = dts;
			Processor = processor;
		}

		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			// Returned as is when no segment is found, so callers get an empty sequence.
			XdmValue finalNode = XdmEmptySequence.Instance;
			if (arguments.Any())
			{
				// Attributes are scanned for the first one whose local name is contextRef,
				// regardless of its namespace.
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
				// If the context map is null, the null-conditional skips TryGetValue, so refNode
				// stays null and the id scan runs instead.
				DTS.InstanceXbrlDoc!.ContextsXdmNode?.TryGetValue(contextRef, out refNode);
				if (refNode != null)
				{
					// Only the first segment descendant of the resolved context is used.
					IEnumerator nextResultNodes = refNode.EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "segment"));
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
						// The freshly built tree serves this call only and is not saved to the
						// instance document.
						var x = DTS.InstanceXbrlDoc.ThisXDocument.Root.GetXmlNode();
						thisX = Processor.NewDocumentBuilder().Build(x);
					}
					// Contexts are read only as direct children, in the instance namespace, of the
					// node that GetFirst returns from the document's children.
					IEnumerator contexts = (thisX.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>()).EnumerateAxis(XdmAxis.Child, new QName(Namespaces.XbrlInstanceNamespace, "context"));
					while (contexts.MoveNext())
					{
						XdmNode context1 = (XdmNode)contexts.Current;
						IEnumerator context1Values = context1.EnumerateAxis(XdmAxis.Attribute);
						while (context1Values.MoveNext())
						{
							var node = (XdmNode)context1Values.Current;
							// The id attribute is compared ordinally with contextRef. After a hit
							// the attribute loop stops and the scan moves on to the next context.
							if(node.NodeName.LocalName.Equals("id") && node.StringValue == contextRef)
							{
								IEnumerator nextResultNodes = context1.EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "segment"));
								while (nextResultNodes.MoveNext())
								{
									finalNode = (XdmNode)nextResultNodes.Current;
									break;
								}	
								break;
							}
						}
						
					}

				}
				return finalNode;
			}
			return XdmEmptySequence.Instance;
		}
	}
	
	
	public class EntitySegmentXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "entity-segment");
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
			return new EntitySegmentXfiCall();
		}
	}
	public class EntitySegmentXfiCall : ExtensionFunctionCall
	{

		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			XdmNode finalNode = new XdmNode(null);
			if (arguments.Any())
			{
				// Only direct segment children of the entity element are visited. If several exist
				// the last one is kept, and with none the node made before the loop is returned.
				IEnumerator nextResultNodes = ((XdmNode) arguments[0]).EnumerateAxis(XdmAxis.Child,new QName(Namespaces.XbrlInstanceNamespace, "segment"));
				while (nextResultNodes.MoveNext())
				{
					finalNode = (XdmNode)nextResultNodes.Current;

				}
				return finalNode;
			}
			return XdmEmptySequence.Instance;
		}
	}
	
	
	public class ContextSegmentXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "context-segment");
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
			return new ContextSegmentXfiCall();
		}
	}
	public class ContextSegmentXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			XdmNode finalNode = new XdmNode(null);
			if (arguments.Any())
			{
				// Unlike the entity form, this searches all descendants, so a segment anywhere
				// inside the context, for example under its entity, is found. The last match wins.
				IEnumerator nextResultNodes = ((XdmNode) arguments[0]).EnumerateAxis(XdmAxis.Descendant,new QName(Namespaces.XbrlInstanceNamespace, "segment"));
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
