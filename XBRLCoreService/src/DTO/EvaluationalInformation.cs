namespace XBRLCoreService.DTO;

/// <summary>
/// Объект, который хранит вычисляемые параметры таксономии.
/// </summary>
public record EvaluationalInformation
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="EvaluationalInformation"/>.
    /// </summary>
    /// <param name="taxonomyId">Идентификатор таксономии.</param>
    /// <param name="entryPoint">Главный файл таксономии.</param>
    /// <param name="reportsParameter">Параметры отчетов.</param>
    public EvaluationalInformation(string taxonomyId, string entryPoint, Dictionary<string, string> reportsParameter)
    {
        TaxonomyId = taxonomyId;
        EntryPoint = entryPoint;
        ReportsParameter = reportsParameter;
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="EvaluationalInformation"/>.
    /// </summary>
    /// <param name="taxonomyId">Идентификатор таксономии.</param>
    /// <param name="entryPoint">Главный файл таксономии.</param>
    /// <param name="expressions">Вычисляемые выражения.</param>
    /// <param name="reportsParameter">Параметры отчетов.</param>
    public EvaluationalInformation(string taxonomyId, string entryPoint, IEnumerable<string> expressions, Dictionary<string, string> reportsParameter)
        : this(taxonomyId, entryPoint, reportsParameter)
    {
        // Expressions stays null when the three-argument constructor is used.
        Expressions = expressions;
        ReportsParameter = reportsParameter;
    }

    /// <summary>
    /// Идентификатор таксономии.
    /// </summary>
    public string TaxonomyId { get; init; }

    /// <summary>
    /// Главный файл таксономии.
    /// </summary>
    public string EntryPoint { get; init; }

    /// <summary>
    /// Вычисляемые выражения.
    /// </summary>
    public IEnumerable<string> Expressions { get; set; }

    /// <summary>
    /// The initializer applies only to object-initializer creation; both constructors overwrite it
    /// with the given dictionary, which may be null.
    /// </summary>
    public Dictionary<string, string> ReportsParameter { get; set; } = new(); 
}
