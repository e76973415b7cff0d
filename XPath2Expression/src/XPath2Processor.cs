/*
 * Provides one processor, created on first access to Instance and shared from then on, with XBRL
 * instance extension functions registered on it at construction. The expression and context
 * factories use this processor whenever none has been assigned to them. XPath2Value also uses it
 * for the compiler behind its boolean conversion. Expressions compiled through these paths can
 * therefore call the registered functions by their qualified names.
 */
using XPath2Expression.Functions;
using XPathParser.Api;

namespace XPath2Expression;
public class XPath2Processor : IProcessor
{
    static XPath2Processor instance = null;

    readonly Processor processor;
    public static XPath2Processor Instance => instance ?? (instance = new());

    /// <summary>
    /// The constructor is private, so the only processor built here is the one behind Instance, and
    /// it gets its functions before anyone can use it.
    /// </summary>
    private XPath2Processor()
    {
        processor = new();
        RegisterExtensionFunctions(processor);
    }

    public Processor Processor => processor;

    /// <summary>
    /// Each definition object sets a function's qualified name, argument count and types, and
    /// result type, as ContextEntityXfi does; its MakeFunctionCall supplies the code that runs.
    /// This method is called only from the private constructor, on the processor that the
    /// constructor creates.
    /// </summary>
    protected static void RegisterExtensionFunctions(Processor processor)
    {
        // precision
        processor.RegisterExtensionFunction(new PrecisionXfi());
        // context
        processor.RegisterExtensionFunction(new ContextXfi());

        // unit
        processor.RegisterExtensionFunction(new UnitXfi());
        // unit-numerator
        processor.RegisterExtensionFunction(new UnitNumeratorXfi());
        // unit-denominator
        processor.RegisterExtensionFunction(new UnitDenominatorXfi());
        // measure-name
        processor.RegisterExtensionFunction(new MeasureNameXfi());

        // period
        processor.RegisterExtensionFunction(new PeriodXfi());
        // context-period
        processor.RegisterExtensionFunction(new ContextPeriodXfi());
        // is-start-end-period
        processor.RegisterExtensionFunction(new IsStartEndPeriodXfi());
        // is-forever-period
        processor.RegisterExtensionFunction(new IsForeverPeriodXfi());
        // is-duration-period
        processor.RegisterExtensionFunction(new IsDurationPeriodXfi());
        // is-instant-period
        processor.RegisterExtensionFunction(new IsInstantPeriodXfi());
        // period-start
        processor.RegisterExtensionFunction(new PeriodStartXfi());
        // period-end
        processor.RegisterExtensionFunction(new PeriodEndXfi());
        // period-instant
        processor.RegisterExtensionFunction(new PeriodInstantXfi());

        // entity
        processor.RegisterExtensionFunction(new EntityXfi());
        // context-entity
        processor.RegisterExtensionFunction(new ContextEntityXfi());
        // identifier
        processor.RegisterExtensionFunction(new IdentifierXfi());
        // context-identifier
        processor.RegisterExtensionFunction(new ContextIdentifierXfi());
        // entity-identifier
        processor.RegisterExtensionFunction(new EntityIdentifierXfi());
        // identifier-value
        processor.RegisterExtensionFunction(new IdentifierValueXfi());
        // identifier-scheme
        processor.RegisterExtensionFunction(new IdentifierSchemeXfi());
        // entity-segment
        processor.RegisterExtensionFunction(new EntitySegmentXfi());
        // context-segment
        processor.RegisterExtensionFunction(new ContextSegmentXfi());
        // context-scenario
        processor.RegisterExtensionFunction(new ContextScenarioXfi());
        // items-in-instance
        processor.RegisterExtensionFunction(new ItemsInInstanceXfi());
        // tuples-in-instance
        processor.RegisterExtensionFunction(new TuplesInInstanceXfi());
        // items-in-tuple
        processor.RegisterExtensionFunction(new ItemsInTupleXfi());
        // tuples-in-tuple
        processor.RegisterExtensionFunction(new TuplesInTupleXfi());
        // identical-nodes
        processor.RegisterExtensionFunction(new IdenticalNodesXfi());
        // s-equal
        processor.RegisterExtensionFunction(new SEqualXfi());
        // u-equal
        processor.RegisterExtensionFunction(new UEqualXfi());

        // fact-explicit-dimension-value
        processor.RegisterExtensionFunction(new FactExplicitDimensionValueXfi());
        processor.RegisterExtensionFunction(new FactDimensionSequal2Xfi());
    }
}
