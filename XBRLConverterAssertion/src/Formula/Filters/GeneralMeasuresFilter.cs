/*
 * Keeps numeric facts whose unit element passes an XPath test from the test attribute; the result
 * matches only when it is the exact string "true", and Complement keeps those that fail.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public class GeneralMeasuresFilter : UnitCoverFilter
	{
		public string Test { get; set; }

		public GeneralMeasuresFilter(XBRLConverter.Assertion.Linkbase.Resource resource, DTS dts) : base(resource, dts)
		{
			string test = (string)resource.ResourceXElement.Attribute("test") ?? "";
			Test = Regex.Replace(test.Trim(), @"\s+", " ");
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			Dts = dts;
			List<FactItem> factItemsToInclude = new List<FactItem>();

			foreach (FactItem item in itemsToFilter)
			{
				// Non-numeric facts are never kept, even under Complement.
				if (item.Concept.IsNumeric)
				{
					string result = EvaluateExpression<string>(Test, variableSet, item.UnitRef.UnitElement);
					if (Complement ? !result.Equals("true") : result.Equals("true"))
					{
						factItemsToInclude.Add(item);
					}
				}
			}

			return factItemsToInclude;
		}
	}
}
