using System.Collections.Generic;
using System.Text.Json.Serialization;
using XBRLAssertion.EvaluationResults.TextResult;
using XBRLConverter.Assertion.LogData;

namespace XBRLConverter.Assertion.EvaluationResults
{
    /// <summary>
    /// Содержит результат проверки XBRL-документа на основе одного утверждения.
    /// </summary>
    public class AssertionEvaluationResult
    {
        /// <summary>
        /// Идентификатор утверждения
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Тестовое логическое выражение
        /// </summary>
        public string Test { get; set; }
        /// <summary>
        /// Удовлетворено ли утверждение в соответствии с значением логического выражения Test на основе проверяемого XBRL-документа.
        /// </summary>
        public bool IsSatisfied { get; set; }
        /// <summary>
        /// Не null только в случае ошибок/предупреждений (таксономических, не связанных с ошибками кода программы)
        /// </summary>
        public string TaxonomySeverityId { get; set; }
        /// <summary>
        /// Не null только в случае ошибок/предупреждений (таксономических, не связанных с ошибками кода программы)
        /// </summary>
        public string TaxonomySeverityTitle { get; set; }
        /// <summary>
        /// Расширенное сообщение, показываемое в окне предварительного просмотра
        /// </summary>
        public string ExtendedMessage { get; set; }
        /// <summary>
        /// Сообщения. Наполняются сразу из нескольких источников
        /// </summary>
        public List <TaxonomyMessage> Messages { get; set; } = new List <TaxonomyMessage>();
        /// <summary>
        /// Переменные, участвующие в проверке.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<LogAssertionVariableData> Variables { get; set; } = new List<LogAssertionVariableData>();
    }
}
