/*
 * Runs a formula validation pass over a DTS. It evaluates every existence assertion, then every
 * value assertion, checking for cancellation before each one, and gathers failures into a single
 * ValidationResult that Evaluate returns. Each assertion receives this processor and a log
 * delegate. A failure reaches the results through AddFailure, either directly or through
 * LogAssertionException, which turns an exception into a failure entry carrying the assertion's
 * severity id. An exception from one assertion is logged and the run moves on to the next.
 * GetAllAG_Controls separately selects value assertions by role and id prefix, ordered by a
 * numeric priority variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using XBRLConverter.Assertion.EvaluationResults;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.LogData;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula
{
    using XBRLAssertion.EvaluationResults.TextResult;

    public class FormulaProcessor
    {
        public FormulaProcessor(DTS dtsXbrl, CancellationTokenSource token)
        {
            CancellationToken = token;
            this.Dts = dtsXbrl;
        }

        /// <summary>
        /// Created once per processor and never reset, so calling Evaluate again adds further
        /// entries to the same result.
        /// </summary>
        public ValidationResult EvaluationResults { get; } = new ValidationResult();
        public DTS Dts { get; private set; }
        public int CurrentFormulaIndex { get; internal set; }

        internal int assertionsSatisfied;
        internal int assertionsNotSatisfied;
        internal bool showNotifications = false;

        public CancellationTokenSource CancellationToken { get; }

        /// <param name="showNotifications">Should show messages about result of Assertions evaluation</param>
        public ValidationResult Evaluate(bool showNotifications, Action<string> log)
        {
            // Stored on the instance so that the assertions evaluated with this processor can read
            // it.
            this.showNotifications = showNotifications;
            try
            {
                // A cancelled token returns the result unchanged, without evaluating anything.
                if ((this.CancellationToken.IsCancellationRequested))
                {
                    return EvaluationResults;
                }
                try
                {
                    EvaluateAssertions(log);
                }
                catch (Exception ex)
                {
                    // The inner handler logs the full exception text under a Russian-language
                    // prefix. The outer handler catches anything thrown outside
                    // EvaluateAssertions, including from this log call, and logs only the message.
                    log($"В EvaluateAssertions произошла ошибка. {ex}");
                }
            }
            catch (Exception ex)
            {
                log(ex.Message);
            }
            return EvaluationResults;
        }

        public void LogAssertionException(VariableSetAssertion assertion, Exception ex, string message)
        {
            var evaluationResult = new AssertionEvaluationResult
            {
                Id = assertion.Id,
                Test = assertion.Test,
            };
            // The prefix "No value has been supplied for variable" is 39 characters long, so
            // Substring(39) keeps only the variable part that follows it, and a Russian-language
            // prefix is put in front of that part. Any other message is copied as is.
            if (ex.Message.StartsWith("No value has been supplied for variable"))
                evaluationResult.Messages.Add(new DefaultMessage("Не задано значение переменной" + ex.Message.Substring(39, ex.Message.Length - 39)));
            else
                evaluationResult.Messages.Add(new DefaultMessage($"{ex.Message}"));

            if (ex != null)
                evaluationResult.ExtendedMessage = $"{ex.Message}";

            // The severity id is set only when the assertion has an unsatisfied-message severity.
            // Without it, AddFailure records the failure but raises neither the error nor the
            // warning flag.
            if (assertion.MessageUnsatisfiedSeverity != null)
                evaluationResult.TaxonomySeverityId = assertion.MessageUnsatisfiedSeverity.HrefResourceId;
            AddFailure(evaluationResult);
        }

        /// <summary>
        /// Failures are put at the front of the list, so the latest failure comes first. The error
        /// and warning flags are raised only when the severity id is exactly "ERROR" or "WARNING";
        /// any other id leaves both flags unchanged.
        /// </summary>
        internal void AddFailure(AssertionEvaluationResult evaluationResult)
        {
            EvaluationResults.Errors.Insert(0, evaluationResult);
            if (evaluationResult.TaxonomySeverityId == "ERROR")
            {
                EvaluationResults.HasErrors = true;
            }
            else if (evaluationResult.TaxonomySeverityId == "WARNING")
            {
                EvaluationResults.HasWarnings = true;
            }
        }

        public void LogAssertionEvaluationResult(VariableSetAssertion assertion, AssertionEvaluationResult evaluationResult)
        {
            var prefix = evaluationResult.IsSatisfied ? "SATISFIED\r\n" + assertion.Test + "\r\n" : "FAILED\r\n" + assertion.Test + "\r\n";
            foreach (var v in evaluationResult.Variables)
            {
                prefix += v.Concept.Name + "(" + v.Context.ContextRefName + ")\r\n";
            }
        }

        public IEnumerable<ValueAssertion> GetAllAG_Controls(string roleName, string controlsName)
        {
            // An empty or null roleName matches every role, and the id prefix is compared
            // case-insensitively. Each matching assertion must have a variable-set arc whose
            // variable id starts with "PRIORITY" and is a general variable whose select parses as
            // an integer. The sort is numeric, so "3" comes before "10". OrderBy is deferred, so
            // this parsing happens when the sequence is enumerated.
            return Dts.DtsFormula.ValueAssertions.Where(x =>
            (string.IsNullOrEmpty(roleName) || x.Resource.Role == roleName) &&
            x.Id.StartsWith(controlsName, StringComparison.OrdinalIgnoreCase)).OrderBy(x => int.Parse((x.VariableSetArcs.FirstOrDefault(a => a.Variable.Id.StartsWith("PRIORITY", StringComparison.Ordinal)).Variable as GeneralVariable).Select));
        }

        private void EvaluateAssertions(Action<string> log)
        {
            // Existence assertions are evaluated before value assertions. An exception from one is
            // logged with its Id, or its Label when Id is null, and the loop continues.
            foreach (var existenceAssertion in Dts.DtsFormula.ExistenceAssertions)
            {
                if (this.CancellationToken.IsCancellationRequested)
                    return;
                try
                {
                    existenceAssertion.EvaluateAssertion(this, log);
                }
                catch (Exception)
                {
                    log($"Произошла ошибка во время existenceAssertion.EvaluateAssertion. {(existenceAssertion.Id ?? existenceAssertion.Label)}");
                }
            }

            // CurrentFormulaIndex is reset, then incremented before each value assertion, so it is
            // 1-based while that assertion runs. During the third one it is 3. It is also
            // incremented for an assertion that is skipped because cancellation was requested.
            CurrentFormulaIndex = 0;

            foreach (var valueAssertion in Dts.DtsFormula.ValueAssertions)
            {
                CurrentFormulaIndex++;
                if (this.CancellationToken.IsCancellationRequested)
                    return;
                try
                {
                    valueAssertion.EvaluateAssertion(this, log);
                }
                catch (Exception ex)
                {

                    log(ex.Message);
                }
            }

        }

    }
}
