using System.Text.RegularExpressions;

namespace XPath2Expression.Utilities;
/// <summary>
/// Replaces the XPath word operators eq, ne, lt, gt, le and ge with =, !=, &lt;, &gt;, &lt;= and
/// &gt;=. A word is replaced only when the character before it and the character after it come from
/// the delimiter classes. The constructor builds one compiled regex and replacement per operator,
/// keyed by the word, and Check applies each in turn.
/// </summary>
sealed class SelectorExpressionChecker
{
    const string keyBefore = "before";
    const string keyAfter = "after";
    const string expressionCharOperatorMatch1 = @"(?<before>[\},\\,\s,\)])";
    const string expressionCharOperatorMatch2 = @"(?<after>[\{,\\,\s,\(,\$])";

    readonly string[] charOperators = { "eq", "ne", "lt", "gt", "le", "ge" };
    readonly string[] operators = { "=", "!=", "<", ">", "<=", ">=" };
    readonly Dictionary<string, Tuple<Regex, string>> patternCols = new();
    internal SelectorExpressionChecker()
    {
        for (int i = 0; i < charOperators.Length; i++)
        {
            var co = charOperators[i];
            // The replacement keeps the captured delimiters. For example, "$a eq 1" matches " eq "
            // and becomes "$a = 1".
            Tuple<Regex, string> v = new(new Regex(expressionCharOperatorMatch1 + co + expressionCharOperatorMatch2, RegexOptions.Compiled), $"${{{keyBefore}}}{operators[i]}${{{keyAfter}}}");
            patternCols.Add(co, v);
        }
    }

    internal string Check(string expression)
    {
        string newExpression = expression;
        foreach (var key in patternCols.Keys)
        {
            var p = patternCols[key];
            // Whether to replace is tested on the input text, while the replacements build up in
            // newExpression.
            if (p.Item1.IsMatch(expression))
            {
                newExpression=p.Item1.Replace(newExpression, p.Item2);
            }
        }
        return newExpression;
    }

}
