/*
 * Keeps facts for which an XPath test from the resource's test attribute, with its whitespace
 * collapsed, is true, or is false when Complement is set. Whether the test depends on other fact
 * variables is worked out once and cached. Dependent tests are compiled with the shared XPath2
 * factory and evaluated per fact against the variable set's dependent variables. Independent tests
 * go through the base EvaluateExpression. CheckMatch re-runs a dependent test for one fact against
 * one combination of dependent variable values.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public class GeneralFilter : Filter
	{
		/// <summary>
		/// The set given at construction, used only to decide dependence; evaluation uses the set
		/// passed to each call.
		/// </summary>
		private readonly VariableSet variableSet;
		/// <summary>
		/// The IsSet flag lets a computed false be cached as well as true.
		/// </summary>
		private bool dependOnFactVariableValueIsSet = false;
		private bool dependOnFactVariableValue = false;

		public string Test { get; set; }

		public override bool DependOnFactVariableValue
		{
			get
			{
				if (dependOnFactVariableValueIsSet)
				{
					return dependOnFactVariableValue;
				}

				dependOnFactVariableValue = CheckIfFilterVariableDependent(variableSet, Test);
				dependOnFactVariableValueIsSet = true;
				return dependOnFactVariableValue;
			}
		}

		public GeneralFilter(XBRLConverter.Assertion.Linkbase.Resource resource, DTS dts, VariableSet variableSet) : base(resource, dts)
		{
			string test = (string)resource.ResourceXElement.Attribute("test") ?? "";
			Test = Regex.Replace(test.Trim(), @"\s+", " ");
			this.variableSet = variableSet;
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			Dts = dts;
			namespaces = dts.DtsFormula.Namespaces;
			List<FactItem> factItemsToInclude = new List<FactItem>();

			if (DependOnFactVariableValue)
			{
				try
				{
					try
					{
						List<IExpressionVariable> exprVals = variableSet.GetVariables4VariableDependentFilterExpression();
						// Namespaces are assigned on the shared factory instance before compiling,
						// so prefixes in Test resolve against this DTS's formula namespaces.
						XPath2ExpressionFactory.Instance.Namespaces = namespaces;

						IExpression expression = XPath2ExpressionFactory.Instance.GetExpression(Test);

						foreach (FactItem item in itemsToFilter)
						{
							bool result = expression.EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(item.FactElement), exprVals);
							if (Complement ? !result : result)
							{

								factItemsToInclude.Add(item);

							}
						}

					}
					catch (Exception ex)
					{
						// Retry only for this one failure. Each variable named in the test is
						// bound alone, to one of its values at a time, and a fact is kept at the
						// first value that passes.
						if (ex.Message.StartsWith("A sequence of more than one item is not allowed as the first argument of fn:string"))
						{
							List<string> variables = Test.GetVaribles();

							XPath2ExpressionFactory.Instance.Namespaces = namespaces;
							IExpression expression = XPath2ExpressionFactory.Instance.GetExpression(Test);

							foreach (string varName in variables)
							{
								List<FactItem> vals = variableSet.variableItems[varName];

								foreach (FactItem item in itemsToFilter)
								{
									foreach (FactItem val in vals)
									{
										// Each value is wrapped as a new FactItem built from its
										// XDM value before binding.
										List<IExpressionVariable> exprVals = new List<IExpressionVariable>() { new XPath2ExpressionVariable<FactItem>(varName, new FactItem(val.GetXdmValue()), false) };
										bool result = expression.EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(item.FactElement), exprVals);
										if (Complement ? !result : result)
										{
											factItemsToInclude.Add(item);
											break;
										}
									}
								}
							}
							// The retry returns the facts it kept; any other failure below
							// returns the unfiltered input.
							return factItemsToInclude;

						}
						throw;
					}
				}
				catch (Exception)
				{
					return itemsToFilter;
				}
			}
			else
			{
				foreach (FactItem item in itemsToFilter)
				{
					// The fact element is the context item for the test.
					bool val = EvaluateExpression<bool>(Test, variableSet, item.FactElement);
					if (Complement ? !val : val)
					{
						factItemsToInclude.Add(item);
					}
				}
			}

			return factItemsToInclude;
		}

		internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
		{
			if (!DependOnFactVariableValue)
			{
				// An independent test has already been applied in EvaluateFilter, so every fact
				// matches here.
				return true;
			}

			// Uses the namespaces last assigned on this filter, which EvaluateFilter sets.
			XPath2ExpressionFactory.Instance.Namespaces = namespaces;
			IExpression expr = XPath2ExpressionFactory.Instance.GetExpression(Test);
			bool result = expr.EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(itemToFilter.FactElement), variableSet.GetVariableVals4Expression(expr.GetExpressionVariableNames(), variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false)));
			return Complement ? !result : result;
		}
	}
}
