/*
 * Rewrites the XPath value-comparison keywords eq, ne, lt, gt, le and ge into the general
 * comparison symbols at the same positions in the arrays below. The constructor builds one
 * compiled regex and replacement per keyword, and Check applies them in turn, so "$a eq 5" becomes
 * "$a = 5".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Проверщик селектора xPath3
    /// </summary>
    internal sealed class SelectorExpressionChecker
    {
        /// <summary>
        /// After string.Format the doubled braces become single ones. The keyword must follow a
        /// closing brace, backslash, whitespace or closing parenthesis, and precede an opening
        /// brace, backslash, whitespace, opening parenthesis or dollar sign; commas inside both
        /// classes also match.
        /// </summary>
        private const string PATTERN_COMPARISON_TEMPLATE = @"(?<before>[\}},\\,\s,\)]){0}(?<after>[\{{,\\,\s,\(,\$])";
        /// <summary>
        /// Formats to "${before}&lt;symbol&gt;${after}", which puts back the two surrounding
        /// characters the pattern consumed.
        /// </summary>
        private const string PATTERN_REPLACEMENT_TEMPLATE = "$" + "{{before}}" + "{0}" + "$" + "{{after}}";

        private readonly string[] charOperators = { "eq", "ne", "lt", "gt", "le", "ge" };
        private readonly string[] operators = { "=", "!=", "<", ">", "<=", ">=" };

        private readonly Dictionary<string, System.Tuple<Regex,string>> patternCols = new Dictionary<string, System.Tuple<Regex, string>>();

        internal SelectorExpressionChecker()
        {
            for (int i = 0; i < charOperators.Length; i++)
            {
                var pattern = string.Format(PATTERN_COMPARISON_TEMPLATE, charOperators[i]);
                var replacement = string.Format(PATTERN_REPLACEMENT_TEMPLATE, operators[i]);
                var patternCol = new System.Tuple<Regex, string>(new Regex(pattern, RegexOptions.Compiled), replacement);
                patternCols.Add(charOperators[i], patternCol);
            }

                   

        }
        internal string Check(string expression)
        {
            var expr = expression;

            
            foreach (var key in patternCols.Keys)
            {
                var patternCol = patternCols[key];

                if (patternCol.Item1.IsMatch(expression))
                {
                    expr = patternCol.Item1.Replace(expr, patternCol.Item2);
                }
            }
            return expr;
        }
    }
}
