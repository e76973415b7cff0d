/*
 * Defines an XPath extension function that takes two element sequences and returns a boolean
 * telling whether they hold the same items. The definition states its name, arity and types, and
 * MakeFunctionCall returns the call object that runs the comparison.
 */
using System;
using System.Linq;
using XPathParser.Api;
using XBRLConverter.Assertion;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Functions
{
	public class IdenticalNodesXfi : ExtensionFunctionDefinition
	{
		public override QName FunctionName
		{
			get
			{
				return new QName(Namespaces.XbrlFunctionInstanceNamespace, "identical-nodes");
			}
		}

		public override int MinimumNumberOfArguments
		{
			get
			{
				return 2;
			}
		}

		public override int MaximumNumberOfArguments
		{
			get
			{
				return 2;
			}
		}

		public override XdmSequenceType[] ArgumentTypes
		{
			get
			{
				// Both arguments accept any number of elements, including none.
				return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '*'), new XdmSequenceType(XdmNodeKind.Element, '*') };
			}
		}

		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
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
			return new IdenticalNodesXfiCall();
		}
	}
	public class IdenticalNodesXfiCall : ExtensionFunctionCall
	{
		public override XdmValue Call(XdmValue[] arguments, DynamicContext context)
		{
			if (arguments.Any())
			{
				var a = arguments[0];
				// Reads the second argument declared by the definition.
				var b = arguments[1];
				// Differing lengths end the check early: three nodes against two gives false
				// without comparing any items.
				if(a.Count != b.Count)
				{
					return new XdmAtomicValue(false);
				}
				// Each item of a must be found in b. Duplicates are not tallied, so with equal
				// counts a = [x, x] and b = [x, y] still gives true.
				foreach(XdmItem item in a.GetList())
				{
					if(!b.GetList().Contains(item))
					{
						return new XdmAtomicValue(false);
					}
				} 
				return new XdmAtomicValue(true);
			}
			// An empty argument array yields the empty sequence instead of a boolean.
			return XdmEmptySequence.Instance;
		}
	}
}
