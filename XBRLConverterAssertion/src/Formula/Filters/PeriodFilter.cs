/*
 * Shared base for the period start, end and instant filters. It turns the resource's date and
 * optional time expressions into a DateTime. The three-argument constructor captures the variable
 * set and both expression strings. DependOnFactVariableValue then decides, once, whether the value
 * can be computed up front, through the first GetDateAndTime overload, which sets Date, Time and
 * DateT. Otherwise the value is computed per fact, through the second overload, which returns the
 * DateTime and sets no properties.
 */
using System;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public abstract class PeriodFilter : PeriodCoverFilter
    {
        public string Date { get; set; }

        public string Time { get; set; }

        public DateTime DateT { get; set; }
        /// <summary>
        /// This is the variable set captured at construction. DependOnFactVariableValue uses it,
        /// not any set passed in later.
        /// </summary>
        protected VariableSet variableSet;

        /// <summary>
        /// Value extracted from the attribute date, used to compute the value of Date
        /// </summary>
        protected string expressionDate;

        /// <summary>
        /// Value of the attribute time, used to compute the value of Time (optional)
        /// </summary>
        protected string expTime;

        /// <summary>
        /// This caches the dependency check. Once the getter has run, later changes to the
        /// expressions or the variable set are not seen.
        /// </summary>
        private bool dependOnFactVariableValueIsSet = false;

        private bool dependOnFactVariableValue = false;

        public PeriodFilter(Resource resource, DTS dts) : base(resource, dts)
        {

        }

        /// <summary>
        /// The derived filters use this constructor. The two-argument one leaves the variable set
        /// and both expression strings unset.
        /// </summary>
        public PeriodFilter(VariableSet variableSet, Resource resource, DTS dts) : base(resource, dts)
        {
            this.variableSet = variableSet;
            this.expressionDate = GetExpressionForDate(Resource);
            this.expTime = GetExpressionForTime(Resource);
        }

        public override bool DependOnFactVariableValue
        {
            get
            {
                // The result is computed only on the first read and is cached from then on.
                if (dependOnFactVariableValueIsSet) return dependOnFactVariableValue;
                if (!string.IsNullOrEmpty(expressionDate)) dependOnFactVariableValue = CheckIfFilterVariableDependent(variableSet, expressionDate);
                // The filter is dependent when either the date or the time expression refers to a
                // fact variable. An empty expression is skipped and does not count.
                if (!string.IsNullOrEmpty(expTime)) dependOnFactVariableValue = dependOnFactVariableValue || CheckIfFilterVariableDependent(variableSet, expTime);
                this.dependOnFactVariableValueIsSet = true;
                return dependOnFactVariableValue;
            }
        }

        protected static string GetExpressionForTime(Resource resource)
        {
            // This expression is empty if the time attribute does not exist,
            // so the implementer must be aware of this possibility.
            string time = (string)resource.ResourceXElement.Attribute("time") ?? string.Empty;
            return Regex.Replace(time.Trim(), @"\s+", " ");
        }

        public static string GetExpressionForDate(Resource resource)
        {
            string date = (string)resource.ResourceXElement.Attribute("date") ?? string.Empty;
            return Regex.Replace(date.Trim(), @"\s+", " ");
        }

        /// <summary>
        /// This overload is used when nothing depends on fact variables. The expressions are
        /// evaluated with no context item.
        /// </summary>
        protected void GetDateAndTime(VariableSet variableSet)
        {
            Date = EvaluateExpression<string>(expressionDate, variableSet, null, null);
            // An empty time expression means midnight. For example, date "2020-06-30" and time
            // "12:00:00" give 2020-06-30 12:00:00, while the same date with no time gives
            // 2020-06-30 00:00:00.
            if (expTime != string.Empty)
            {
                Time = EvaluateExpression<string>(expTime, variableSet, null, null);
                // DateTime.Parse throws if the joined string is not a date and time form it
                // recognises.
                DateT = DateTime.Parse(Date + " " + Time);
            }
            else
            {
                Time = "00:00:00";
                DateT = DateTime.Parse(Date + " " + Time);
            }
        }

        /// <summary>
        /// This overload is used per fact on the dependent path. Each expression is evaluated with
        /// the fact element as context item. Variable values come from the names the expression
        /// uses, resolved against variables built from dependentVariableValues.
        /// </summary>
        protected DateTime GetDateAndTime(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            IExpression xpath2ExpressionDate = XPath2ExpressionFactory.Instance.GetExpression(expressionDate);
            string value = xpath2ExpressionDate.EvaluateExpression<string>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(itemToFilter.FactElement),
                variableSet.GetVariableVals4Expression(xpath2ExpressionDate.GetExpressionVariableNames(), variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false), false));
            // The default of "00:00:00" stands when there is no time expression, matching the
            // midnight default of the other overload.
            string expressionTime = "00:00:00";
            if (expTime != string.Empty)
            {
                IExpression xpath2ExpressionTime = XPath2ExpressionFactory.Instance.GetExpression(expTime);
                expressionTime = xpath2ExpressionTime.EvaluateExpression<string>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(itemToFilter.FactElement),
                    variableSet.GetVariableVals4Expression(xpath2ExpressionTime.GetExpressionVariableNames(), variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false), false));
            }
            // The date and time strings are joined with a space and parsed. A bad result throws
            // instead of returning a default.
            return DateTime.Parse(value + " " + expressionTime);
        }
    }
}
