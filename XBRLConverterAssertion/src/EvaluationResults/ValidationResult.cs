using System.Collections.Generic;

namespace XBRLConverter.Assertion.EvaluationResults
{
    /// <summary>
    /// Aggregate outcome of one validation run.
    /// </summary>
    public class ValidationResult
    {

        /// <summary>
        /// Происходила ли хоть раз(в любом экземпляре assertion, variable set) ошибка(не связанная с кодом программы, а именно связанная с таксономией и XBRL-документом) при проверке утверждений в соответствии с таксономией
        /// </summary>
        public bool HasErrors { get; set; } = false;
        /// <summary>
        /// Происходило ли хоть раз(в любом экземпляре assertion, variable set) предупреждение(не связанное с кодом программы, а именно связанное с таксономией и XBRL-документом) при проверке утверждений в соответствии с таксономией
        /// </summary>
        public bool HasWarnings { get; set; } = false;

        /// <summary>
        /// Содержит результаты проверки утверждений для каждого из проверяемых XBRL-документов
        /// </summary>
        public List<AssertionEvaluationResult> Errors { get; set; } = new List<AssertionEvaluationResult>();
    }
}
