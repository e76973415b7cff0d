/*
 * Keeps facts whose context entity identifier passes an XPath test from the test attribute, with
 * Complement inverting the match. The filter reports entity-identifier as the covered aspect while
 * Cover is set.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public class IdentifierFilter : Filter
	{
		private List<string> aspectCovered;
		public string Test { get; set; }

		public IdentifierFilter(XBRLConverter.Assertion.Linkbase.Resource resource, DTS dts) : base(resource, dts)
		{
			string test = (string)resource.ResourceXElement.Attribute("test") ?? "";
			Test = Regex.Replace(test.Trim(), @"\s+", " ");
		}

		public override List<string> AspectCovered
		{
			get
			{
				if (Cover)
				{
					aspectCovered = new List<string>() { "entity-identifier" };
				}
				return aspectCovered;
			}
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			Dts = dts;
			List<FactItem> factItemsToInclude = new List<FactItem>();

			foreach (FactItem item in itemsToFilter)
			{
				Context context = item.ContextRef;
				// Evaluated with no variable set against the xbrli identifier child of the
				// context's entity element. A result matches only when it is the exact string
				// "true"; any other value counts as failing, so Complement keeps that fact.
				string result = EvaluateExpression<string>(Test, null, context.EntityElement.Element("{http://www.xbrl.org/2003/instance}identifier"));
				if (Complement ? !result.Equals("true") : result.Equals("true"))
				{
					factItemsToInclude.Add(item);
				}
			}

			return factItemsToInclude;
		}
	}
}
