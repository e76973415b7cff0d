namespace XBRLAssertion.EvaluationResults.TextResult
{
    /// <summary>
    /// Вид сообщения
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Default message type, value 0.
        /// </summary>
        Message = 0,
        Terse = 1,
        Verbose = 2,
    }
}
