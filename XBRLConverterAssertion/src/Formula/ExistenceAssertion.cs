using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;


namespace XBRLConverter.Assertion.Formula
{
    /// <summary>
    /// Represents an existence assertion in an XBRL assertion formula.
    /// Existence assertions in XBRL allow you to check if a fact with a specific concept exists in an instance document.
    /// In this constructor, the provided <paramref name="resourceAssertion"/> parameter is an XElement representing the existence assertion resource.
    /// The XML structure of the existence assertion resource contains information about the filters that define the fact to be checked.
    /// </summary>
    public class ExistenceAssertion : VariableSetAssertion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExistenceAssertion"/> class with the specified resource assertion.
        /// </summary>
        /// <param name="resourceAssertion">The resource assertion.</param>
        public ExistenceAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS dts) : base(resourceAssertion, namespaces, dts)
        {
            // With no test of its own, the assertion passes when at least one fact combination
            // exists, because the context item is the combination count: 3 combinations give "3 gt
            // 0", which is true.
            Test ??= @". gt 0";
        }

        /// <summary>
        /// Evaluates the assertion using the specified formula processor.
        /// </summary>
        /// <param name="formulaProcessor">The formula processor used for evaluating the assertion.</param>
        public override void EvaluateAssertion(FormulaProcessor formulaProcessor, Action<string> log)
        {
            int resultEvaluation = 1;

            // Clear old data
            variableItems.Clear();

            // This state lives on the instance and is reused across evaluations, so it is reset
            // here; otherwise facts and evaluation orders from an earlier run would be mixed into
            // this one.
            variableAsSequenceEntries.Clear();
            variableAsItem.Clear();
            variableNamesAsItem.Clear();
            dependencyGraph = new();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();

            // This may still be null on the first run; it is created further down, after the
            // selector is bound.
            VariableFallBack?.Clear();

            factXdmArrayToOriginalSequenceFacts?.Clear();

            // Parameters must be declared to the compiler before the test is compiled into a
            // selector below.
            DeclareParameters(this, compiler);

            foreach (VariableSet vs in VariableSetArcs)
            {
                if (vs.Variable is FactVariable || vs.Variable is GeneralVariable)
                {
                    // The check is textual: if a fact or general variable's name occurs anywhere
                    // in Test, evaluation stops before anything is compiled or counted.
                    if (Test.Contains(vs.Name))
                    {
                        log(@"Error: The Existence Assertion: " + Label + @" . the existence-assertion expression has a variable dependency on a general variable or a fact variable.");
                        return;
                    }
                }
            }

            // Get the XPath selector and bind variables to it.
            XPathSelector XpathSelector = FormulaResource.GetSelector(Test, compiler);

            BindParameters(XpathSelector, this);

            VariableFallBack ??= new Dictionary<string, XdmValue>();

            // Compute Fact tree
            try
            {
                EvaluateFactVariables(variableItems, variableSequences);
            }
            catch (Exception e)
            {
                // A failure while collecting facts counts as not satisfied, and no message is
                // built for it.
                log("Assertion:" + Id + " message:" + e.Message);
                formulaProcessor.assertionsNotSatisfied++;
                return;
            }

            // 'builded' is a boolean variable that keeps track of whether a message has already been built or not.
            bool builded = false;

            // If any fact variable produced no entry, the assertion is reported as failed with no
            // variable bindings.
            if (variableItems.Count != FactVariables.Count)
            {
                // If a message has not been built yet, build one now
                if (!builded)
                {
                    // Build a message based on the given test and result using an empty list of variable bindings
                    BuildMessage4Expression(false, formulaProcessor, new List<IExpressionVariable>());
                }
                return;
            }

            // Evaluating existence Assertion
            // for loops are used to iterate over a list of facts in variableItems, and create a cartesian product of fact items.
            // And then for each set of result set
            // facts, the test expression is evaluated using the XPath selector. The result of the
            // evaluation is stored in the evaluation variable.

            // Each fact item in variableItems is appended to the list variableAsItem.
            for (int d = 0; d < variableItems.Count; d++)
            {
                // Both lists are filled from the same enumeration of variableItems, so index d
                // names the same variable in each.
                variableAsItem.Add(variableItems.ElementAt(d).Value);
                variableNamesAsItem.Add(variableItems.ElementAt(d).Key);
            }

            // Every fact of each variable is paired with every fact of the others; 2 facts times 3
            // facts give 6 combinations.
            List<List<FactItem>> resultSet = VariableSet.ConvertToList(MyExtensions.CartesianProduct(variableAsItem).ToList());

            variableAsSequenceEntries.Clear();

            // iterate through the cartesian product of variable items
            // and evaluate the test for each combination of variable items == for each result facts
            if (ImplicitFiltering && variableItems.Count > 1)
            {
                // Only with implicit filtering and more than one variable is each combination
                // checked for matching aspects; only matching ones are counted, and the count is
                // evaluated once.
                int matchingCount = 0;
                foreach (List<FactItem> resultFacts in resultSet)
                {
                    // Each combination fills the sequence entries afresh.
                    variableAsSequenceEntries.Clear();
                    if (ImplicitlyMatchItems(resultFacts.ToArray()))
                    {
                        matchingCount++;
                    }
                }

                XpathSelector.ContextItem = new XdmAtomicValue(matchingCount);

                // The test must yield a boolean; any other result makes bool.Parse throw
                // FormatException, which is not caught here.
                bool evaluation = bool.Parse(XpathSelector.Evaluate().ToString());

                // if 'builded' is false
                if (!builded)
                {
                    // Call the build method to build the message
                    // and create a log entry based on the result of the assertion evaluation
                    BuildMessage4Expression(evaluation, formulaProcessor, []);

                    // Mark the assertion as builded to avoid
                    // rebuilding the same message multiple times
                    builded = true;
                }

                resultEvaluation++;
            }
            else
            {
                // With the 6 combinations from the example, the context item is 6.
                XpathSelector.ContextItem = new XdmAtomicValue(resultSet.Count);

                bool evaluation = bool.Parse(XpathSelector.Evaluate().ToString());

                if (!builded)
                {
                    // Call the build method to build the message
                    // and create a log entry based on the result of the assertion evaluation
                    BuildMessage4Expression(evaluation, formulaProcessor, []);

                    // Mark the assertion as builded to avoid
                    // rebuilding the same message multiple times
                    builded = true;
                }

                resultEvaluation++;
            }


            // Here builded is already true, since both branches have built the message.
            if (resultSet.Count == 0)
            {
                // No Facts for this Existence Assertion
                XpathSelector.ContextItem = new XdmAtomicValue(0);

                bool evaluation = bool.Parse(XpathSelector.Evaluate().ToString());


                // if 'builded' is false
                if (!builded)
                {
                    // Call the build method to build the message
                    // and create a log entry based on the result of the assertion evaluation
                    BuildMessage4Expression(evaluation, formulaProcessor, []);
                }
            }
        }
    }
}
