/*
 * Validates an XBRL report given as an upload, as a string or as a stored report id, passing all
 * three to one stream-based method. That method reads the entry point from the report, asks the
 * evaluator for the taxonomy version, and queues a LoadingRequest through Monitoring. The queued
 * delegate builds an assertion evaluator over TaxonomyReader.Taxonomy, loads the report into it
 * and evaluates the formula assertions. When hideVariable is set, variables are cleared from each
 * error before the result is returned.
 */
using Microsoft.Extensions.Logging;
using XBRLConverter.Assertion.EvaluationResults;
using XBRLConverter.Assertion.Taxonomy;
using XBRLCoreService.EnvironmentRuntime;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Scheduler;
using XBRLCoreService.TaxonomyAdaper;
using Microsoft.AspNetCore.Http;

namespace XBRLCoreService.Implementations.XRBL
{
    /// <summary>
    /// Сервис для работы с проверкой XBRL-отчета.
    /// </summary>
    public class ValidationService : IValidationService
    {
        private readonly ILogger<ValidationService> logger;
        private readonly IEvaluatorService evaluator;
        private readonly IReportService reportService;

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        /// <param name="evaluator">Сервис для вычисления версии таксономии по точке входа.</param>
        /// <param name="reportService">Сервис отчетов.</param>
        /// <param name="logger">Логгер.</param>
        public ValidationService(
            IEvaluatorService evaluator,
            IReportService reportService,
            ILogger<ValidationService> logger)
        {
            this.evaluator = evaluator;
            this.reportService = reportService;
            this.logger = logger;
        }

        /// <inheritdoc/>
        public async Task<ValidationResult> ValidateAsync(IFormFile report, bool hideVariable, bool showNotifications, bool showLabels)
        {
            // The upload's stream is passed on and is not disposed here.
            return await ValidateAsync(report.OpenReadStream(), hideVariable, showNotifications, showLabels);
        }

        /// <inheritdoc/>
        public async Task<ValidationResult> ValidateAsync(string report, bool hideVariable, bool showNotifications, bool showLabels)
        {
            using Stream reportStream = TaxonomyReaderProvider.TaxonomyReader.Read(report);
            // The using declaration disposes the stream only after the awaited validation
            // completes.
            return await ValidateAsync(reportStream, hideVariable, showNotifications, showLabels);
        }

        /// <inheritdoc/>
        public async Task<ValidationResult> ValidateByIdAsync(string reportId, bool hideVariable, bool showNotifications, bool showLabels)
        {
            // The stream obtained from the report service is not disposed in this method.
            var reportStream = await this.reportService.GetXbrlXmlReportAsync(reportId);

            return await ValidateAsync(reportStream, hideVariable, showNotifications, showLabels);
        }

        private async Task<ValidationResult> ValidateAsync(Stream report, bool hideVariable, bool showNotifications, bool showLabels)
        {
            ArgumentNullException.ThrowIfNull(report);

            // Reading Length needs a stream that supports it; the same stream is read here for the
            // entry point and again inside the queued delegate.
            logger.LogInformation($"Начало валидации. Размер отчета {report.Length}");
            string entryPoint = EntryPointReader.Instance.ReadEntryPointNameFromReport(report);
            logger.LogInformation($"Точка входа=" + entryPoint);

            // When no loaded taxonomy declares the entry point this throws, and nothing is queued.
            string taxonomyVerion = await evaluator.EvaluateTaxonomyAsync(entryPoint);
            if (TaxonomyReader.Taxonomy != null)
            {
                logger.LogInformation($"Версия таксономии={taxonomyVerion};" +
                    $"{Environment.NewLine}Текущая таксономия={TaxonomyReader.Taxonomy.Version};" +
                    $"{Environment.NewLine}Загрузка меток={TaxonomyReader.Taxonomy.NeedToLoadLabels}" +
                    $"{Environment.NewLine}Текущая точка входа={TaxonomyReader.Taxonomy.PathToEntryPoint}");
            }

            // Labels are loaded only when variables are shown and labels are requested; for
            // example, hideVariable true with showLabels true gives false.
            bool showLabelCondition = (!hideVariable && showLabels);
            // The delegate reads TaxonomyReader.Taxonomy when Monitoring runs it and relies on it
            // being the taxonomy for taxonomyVerion by then; the log lines before and inside it
            // report the current and the new taxonomy.
            var result = await Monitoring<ValidationResult>.AddTaskAsync(new LoadingRequest<ValidationResult>(
                taxonomyVerion,
                entryPoint,
                async () =>
                {
                    logger.LogInformation($"Новая таксономия={TaxonomyReader.Taxonomy?.Version};" +
                            $"{Environment.NewLine}Новая точка входа={TaxonomyReader.Taxonomy?.PathToEntryPoint}");

                    IAddressChanger addressChanger = new TaxonomyLoaderToAddressChangerAdapter(taxonomyVerion);
                    ITaxonomyInfo taxonomyInfo = new TaxonomyInfoAdaper(TaxonomyReader.Taxonomy);
                    var assertionEvaluator = new XBRLConverter.Assertion.Facade.AssertionEvaluator(addressChanger, taxonomyInfo);

                    // Rewinds because reading the entry point has already advanced the stream.
                    report.Seek(0, SeekOrigin.Begin);
                    var formulaProcessor = assertionEvaluator.Init(TaxonomyReader.Taxonomy.PathToEntryPoint, showLabelCondition);
                    assertionEvaluator.LoadXBRLInstance(report);

                    logger.LogInformation($"Количество ValueAssertions={formulaProcessor.Dts.DtsFormula.ValueAssertions.Count};" +
                        $"{Environment.NewLine}Количество ExistenceAssertions={formulaProcessor.Dts.DtsFormula.ExistenceAssertions.Count}");

                    // Evaluation messages go to the error log through the callback instead of
                    // being thrown.
                    ValidationResult validationResult = formulaProcessor.Evaluate(showNotifications, x =>
                    {
                        logger.LogError(x);
                    });
                    return await Task.Run(() => validationResult);
                },
                showLabelCondition));

            // Clearing happens after the queued task returns and touches only Errors; other
            // entries in the result keep their variables.
            if (hideVariable)
            {
                foreach (var errorAssertion in result.Errors)
                {
                    errorAssertion.Variables = null!;
                }
            }

            return result;
        }
    }
}
