/*
 * Runs XPath 2.0 expressions against a small XBRL instance, through the expression factory and, in
 * one test, through the assertion processor's compiler with its period functions registered. Each
 * evaluation parses a fresh document, sets the factory's namespace prefixes, then compiles and
 * evaluates the expression with optional bound variables.
 */
using System.Xml;
using XPath2Expression;
using Xunit;

namespace XBRLCore.Tests;

public class XPath2ExpressionTests
{
    /// <summary>
    /// Two contexts: c1 is an instant (2019-01-31) and c2 a duration (2019-01-01 to 2019-12-31);
    /// fact e:A (10.5) uses c1 and e:B (7) uses c2.
    /// </summary>
    const string Instance = """
        <xbrli:xbrl xmlns:xbrli="http://www.xbrl.org/2003/instance" xmlns:e="urn:e">
          <xbrli:context id="c1"><xbrli:entity><xbrli:identifier scheme="s">1</xbrli:identifier></xbrli:entity>
            <xbrli:period><xbrli:instant>2019-01-31</xbrli:instant></xbrli:period></xbrli:context>
          <xbrli:context id="c2"><xbrli:entity><xbrli:identifier scheme="s">1</xbrli:identifier></xbrli:entity>
            <xbrli:period><xbrli:startDate>2019-01-01</xbrli:startDate><xbrli:endDate>2019-12-31</xbrli:endDate></xbrli:period></xbrli:context>
          <e:A contextRef="c1">10.5</e:A>
          <e:B contextRef="c2">7</e:B>
        </xbrli:xbrl>
        """;

    /// <summary>
    /// Assigns the namespaces to the shared factory singleton, so every call overwrites the
    /// prefixes that any earlier test set there.
    /// </summary>
    static IExpressionContext Context()
    {
        var doc = new XmlDocument();
        doc.LoadXml(Instance);
        var namespaces = new XmlNamespaceManager(doc.NameTable);
        namespaces.AddNamespace("e", "urn:e");
        namespaces.AddNamespace("v", "urn:v");
        // Evaluate calls this before GetExpression, so the factory already holds the e and v
        // prefixes when it builds the expression.
        XPath2ExpressionFactory.Instance.Namespaces = namespaces;
        return XPath2ExpressionContextFactory.Instance.GetExpressionContext(doc.DocumentElement);
    }

    /// <summary>
    /// Each call builds a new context; variables defaults to null when the expression binds none.
    /// </summary>
    static T Evaluate<T>(string expression, List<IExpressionVariable> variables = null)
    {
        var context = Context();
        return XPath2ExpressionFactory.Instance.GetExpression(expression).EvaluateExpression<T>(context, variables);
    }

    [Fact]
    public void Date_arithmetic_with_a_bound_variable_gives_the_lexical_date()
    {
        var variables = new List<IExpressionVariable>
        {
            new XPath2ExpressionVariable<XPath2Value>(new XmlQualifiedName("d", "urn:v"), new XPath2Value("2019-01-31"))
        };
        // 2019 is not a leap year: 2019-01-31 plus 1 day is Feb 1, plus 28 more is Mar 1, and the
        // 30th day lands on 2019-03-02.
        Assert.Equal("2019-03-02", Evaluate<string>("xs:date($v:d) + xs:dayTimeDuration('P30D')", variables));
    }

    [Fact]
    public void Xfi_period_functions_follow_the_fact_context()
    {
        // e:A is 10.5, so e:A * 2 gives 21.
        Assert.True(Evaluate<bool>("xfi:is-instant-period(xfi:period(e:A)) and not(xfi:is-instant-period(xfi:period(e:B))) and e:A * 2 = 21"));
        Assert.True(Evaluate<bool>("xfi:period-end(xfi:period(e:B)) = xs:date('2019-12-31') and xfi:period-instant(xfi:period(e:A)) = xs:date('2019-01-31')"));

        // The assertion processor's own period functions give dates as well.
        var processor = new XPathParser.Api.Processor();
        // Registered before NewXPathCompiler, so the compiled expression can resolve the xfi
        // period functions.
        processor.RegisterExtensionFunction(new XBRLConverter.Assertion.Formula.Functions.PeriodStartXfi());
        processor.RegisterExtensionFunction(new XBRLConverter.Assertion.Formula.Functions.PeriodEndXfi());
        processor.RegisterExtensionFunction(new XBRLConverter.Assertion.Formula.Functions.PeriodInstantXfi());
        var compiler = processor.NewXPathCompiler();
        compiler.DeclareNamespace("xbrli", "http://www.xbrl.org/2003/instance");
        compiler.DeclareNamespace("xfi", "http://www.xbrl.org/2008/function/instance");
        var selector = compiler.Compile("xfi:period-start(//xbrli:context[@id = 'c2']/xbrli:period) = xs:date('2019-01-01') and xfi:period-end(//xbrli:context[@id = 'c2']/xbrli:period) = xs:date('2019-12-31') and xfi:period-instant(//xbrli:context[@id = 'c1']/xbrli:period) = xs:date('2019-01-31')").Load();
        var doc = new XmlDocument();
        doc.LoadXml(Instance);
        // The processor evaluates its own built document, so the instance is parsed again rather
        // than reused from Context.
        selector.ContextItem = processor.NewDocumentBuilder().Build(doc);
        Assert.True(selector.EffectiveBooleanValue());
    }

    /// <summary>
    /// $v:missing has no binding in the variable list, so the expected "[]" depends on it
    /// evaluating to an empty string.
    /// </summary>
    [Fact]
    public void A_variable_without_value_is_bound_to_an_empty_string()
        => Assert.Equal("[]", Evaluate<string>("concat('[', $v:missing, ']')"));

    [Fact]
    public void A_date_without_two_digit_month_is_padded()
    {
        // The single-digit month 1 is expected back as 01.
        Assert.Equal("2019-01-31", Evaluate<string>("xs:date('2019-1-31')"));
        Assert.Equal("2019", Evaluate<string>("string(year-from-date(xs:date('2019-1-31')))"));
    }
}
