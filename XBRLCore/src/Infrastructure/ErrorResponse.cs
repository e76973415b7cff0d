namespace XBRLCore.Infrastructure {
    /// <summary>
    /// Тело ответа с ошибкой
    /// </summary>
    public record ErrorResponse<T>(T Message);
}
