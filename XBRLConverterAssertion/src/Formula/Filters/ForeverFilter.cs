/*
 * Keeps facts whose context has a forever period, or, when Complement is set, only those whose
 * context does not.
 */
using System.Collections.Generic;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public class ForeverFilter : PeriodFilter
	{
		public ForeverFilter(XBRLConverter.Assertion.Linkbase.Resource resource, DTS dts) : base(resource, dts)
		{
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			List<FactItem> result = new List<FactItem>();

			foreach (FactItem item in itemsToFilter)
			{
				Context context = item.ContextRef;
				if ((Complement == false && context.IsForeverPeriod == true) || (Complement == true && context.IsForeverPeriod == false))
				{
					result.Add(item);
				}
			}

			return result;
		}
	}
}
