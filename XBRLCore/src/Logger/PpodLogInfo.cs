/*
 * Describes one log event whose properties serialize through Newtonsoft.Json under PPOD_-prefixed
 * names. The constructor fills the service identity, the level, the health and the two timestamps.
 * Description, Id, Result, AppHost and Throwable start as null, and Security starts as false.
 * Callers set per-event values on the instance afterward.
 */
using Newtonsoft.Json;

namespace XBRLCore.Logger;

/// <summary>
/// Лог событий
/// </summary>
public record PpodLogInfo {

    public PpodLogInfo() {
        Subject = "defaultUser";
        Action = "xbrlcoreAction";
        Object = "xbrlcore";
        // DateTime.Now has local Kind, so "K" appends the offset, such as +03:00. All colons are
        // then removed, so a time of 12:30:45.123 at +03:00 ends as 123045.123+0300.
        DateZone = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffK").Replace(":","");
        // Unix seconds do not depend on the time zone. This clock is read separately from
        // DateZone, so the two values can differ slightly.
        LocalDate = DateTimeOffset.Now.ToUnixTimeSeconds();
        AppModule = "module.xbrlcore.back-end";
        AppName = "XBRLCore";
        AppAlias = "ralbebex-core-xbrl";
        // Category, Severity and Type hold numbers as strings, so they serialize as JSON strings.
        Category = "0";
        Trace = "";
        LogLevel = "INFO";
        Severity = "0";
        Health = "OK";
        Type = "1";
    }

    /// <summary>
    ///     Сервис
    /// </summary>
    [JsonProperty("PPOD_subject")]
    public string? Subject { get; set; }
    /// <summary>
    ///     Действие пользователя
    /// </summary>
    [JsonProperty("PPOD_action")]
    public string? Action { get; set; }
    /// <summary>
    ///     Описание
    /// </summary>
    [JsonProperty("PPOD_description")]
    public string? Description { get; set; }
    /// <summary>
    ///     Объект
    /// </summary>
    [JsonProperty("PPOD_object")]
    public string? Object { get; set; }
    /// <summary>
    ///     ID объекта
    /// </summary>
    [JsonProperty("PPOD_object_ID")]
    public string? Id { get; set; }
    /// <summary>
    ///     Часовой пояс
    /// </summary>
    [JsonProperty("PPOD_date_zone")]
    public string? DateZone { get; set; }
    /// <summary>
    ///     Время лога события
    /// </summary>
    [JsonProperty("PPOD_date_local")]
    public long LocalDate { get; set; }
    /// <summary>
    ///     Результат
    /// </summary>
    [JsonProperty("PPOD_result")]
    public string? Result { get; set; }

    /// <summary>
    ///     Приложение. Может быть в потомках
    /// </summary>
    [JsonProperty("PPOD_app_host")]
    public string? AppHost { get; set; }
    [JsonProperty("PPOD_app_module")]
    public string? AppModule { get; set; }
    [JsonProperty("PPOD_app_name")]
    public string? AppName { get; set; }
    [JsonProperty("PPOD_app_alias")]
    public string? AppAlias { get; set; }
    [JsonProperty("PPOD_category")]
    public string? Category { get; set; }
    [JsonProperty("PPOD_security")]
    public bool Security { get; set; }
    [JsonProperty("PPOD_trace")]
    public string? Trace { get; set; }
    [JsonProperty("PPOD_throwable")]
    public string? Throwable { get; set; }
    [JsonProperty("PPOD_log_level")]
    public string? LogLevel { get; set; }
    [JsonProperty("PPOD_severity")]
    public string? Severity { get; set; }
    [JsonProperty("PPOD_health")]
    public string? Health { get; set; }
    [JsonProperty("PPOD_type")]
    public string? Type { get; set; }
}
