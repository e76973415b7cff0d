/*
 * String helpers that prepare expression text for compiling. CheckSelectorExpression rewrites word
 * comparison operators through one SelectorExpressionChecker, created on first use and then
 * shared. GetVaribles lists the $-variable names in an expression, and GetPrefix and GetLocalName
 * split a prefixed name; GetLocalName keeps its answers in a static dictionary that is never
 * cleared. InsertXsdate adds /xs:date(.) inside max or min calls that read an XBRL period date
 * element.
 */
using System.Text.RegularExpressions;

namespace XPath2Expression.Utilities;
public static class MyExtensions
{
    static SelectorExpressionChecker expressionChecker = null;

    /// <summary>
    /// Lookbehind on $: word characters, optional colons, then word characters or hyphens, so
    /// "$ns:var-1 eq 2" yields "ns:var-1" without the dollar sign.
    /// </summary>
    const string variableMatch = @"(?<=\$)(\w+\:*[\w\-]*)";

    public static string CheckSelectorExpression(this string expression) 
    {
        if (expressionChecker == null)
            expressionChecker = new SelectorExpressionChecker();
        return expressionChecker.Check(expression);
    }


    /// <summary>
    /// Each name is returned once, however often it occurs in the expression.
    /// </summary>
    internal static List<string> GetVaribles(this string expression)
    {
        return new Regex(variableMatch)
            .Matches(expression)
            .OfType<Match>()
            .Select(m => m.Value)
            .Distinct().ToList();
    }


    static readonly Dictionary<string, string> localNameCache = new();

    /// <summary>
    /// Rewinds the enumerator and, if Current is then null, steps once. It returns that item when
    /// it is a T and default otherwise, so a first item of another type gives default.
    /// </summary>
    internal static T GetFirst<T>(this System.Collections.IEnumerator enumerator)
    {
        enumerator.Reset();
        if (enumerator.Current == null)
            enumerator.MoveNext();
        return enumerator.Current is T value ? value : default;
    }

    /// <summary>
    /// Example: "max(xbrli:endDate)". The parenthesis after max closes at position 17, and the
    /// argument contains xbrli:endDate, so the result is "max(xbrli:endDate/xs:date(.))". Keywords
    /// are found as plain substrings, not as whole words.
    /// </summary>
    public static string InsertXsdate(this string expression)
    {
        string[] keywords = { "max", "min" };
        string[] dateItems = { "xbrli:instant", "xbrli:startDate", "xbrli:endDate" };
        bool hasKeyword = false;
        foreach (var keyword in keywords)
        {
            hasKeyword = expression.Contains(keyword);
            if (hasKeyword)
                break;
        }
        if (hasKeyword)
        {
            int index = 0;
            while (index < expression.Length)
            {
                // Takes whichever keyword occurs first at or after index.
                int keywordIndex = expression.IndexOf(keywords[0], index);
                string matchedKeyword = keywords[0];

                // 处理多个关键词的情况
                for (int i = 1; i < keywords.Length; i++)
                {
                    int tmpIndex = expression.IndexOf(keywords[i], index);
                    if (tmpIndex != -1 && (keywordIndex == -1 || tmpIndex < keywordIndex))
                    {
                        keywordIndex = tmpIndex;
                        matchedKeyword = keywords[i];
                    }
                }

                if (keywordIndex == -1)
                {
                    index = expression.Length;
                }
                else
                {
                    index = keywordIndex + matchedKeyword.Length;

                    // Counts parentheses from the character right after the keyword. The first
                    // position where the count returns to zero is taken as the closing parenthesis
                    // of that call.
                    int maxIndex = index;
                    int bracketCount = 0;

                    // 找到max函数的右括号，并更新maxIndex的值
                    for (int j = index; j < expression.Length; j++)
                    {
                        if (expression[j] == '(')
                        {
                            bracketCount++;
                        }
                        else if (expression[j] == ')')
                        {
                            bracketCount--;
                        }

                        if (bracketCount == 0)
                        {
                            maxIndex = j;
                            break;
                        }
                    }

                    int maxClosedBracketIndex = maxIndex;
                    // 去除maxIndex前面的空格
                    for (int k = maxIndex; k > index && expression[k] == ' '; k--)
                    {
                        maxClosedBracketIndex--;
                    }
                    string judgeText = "/xs:date(.)";
                    // The > 11 check keeps the Substring start in range. If the call already ends
                    // in /xs:date(.), nothing is inserted, so running this twice on the same text
                    // changes it only once.
                    if (maxClosedBracketIndex > 11 && expression.Substring(maxClosedBracketIndex - judgeText.Length, judgeText.Length)== judgeText)
                    {
                        index = maxIndex;
                    }
                    else
                    {
                        // The argument is the text between the opening parenthesis at index and
                        // the closing one at maxIndex.
                        string subExpression = maxIndex > index ? expression.Substring(index + 1, maxIndex - index - 1) : string.Empty;
                        // 检查子字符串中是否包含需要插入的字符串

                        bool hasItem = false;
                        foreach (var item in dateItems)
                        {
                            if (subExpression.Contains(item))
                            {
                                hasItem = true;
                                break;
                            }
                        }
                        // 在表达式中插入新字符串
                        if (hasItem)
                        {
                            expression = expression.Insert(maxIndex, judgeText);
                            // Continues after the inserted text, so the new "(.)" is not scanned
                            // as part of another call.
                            index = maxIndex + judgeText.Length;
                        }
                    }
                }
            }
        }
        return expression;
    }

    /// <summary>
    /// "xbrli:instant" gives "instant". With no colon the whole trimmed string is returned, and
    /// with several colons only the second part is kept.
    /// </summary>
    public static string GetLocalName(this string valueQN)
    {
        if (!localNameCache.TryGetValue(valueQN, out var ln))
        {
            var vQNSplit = valueQN.Split(":");
            ln = vQNSplit.Length > 1 ? vQNSplit[1].Trim() : vQNSplit[0].Trim();
            localNameCache.Add(valueQN, ln);
        }
        return ln;
    }
    public static string GetPrefix(this string qname)
    {
        var qSplit = qname.Split(":");
        return qSplit.Length <= 1 ? "" : qSplit[0];
    }
    
}
