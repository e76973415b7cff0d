/*
 * Exposes the report lifecycle as HTTP endpoints: creating, uploading and importing reports,
 * opening their tables by role, updating, exporting to XBRL/XSD/matrix, validating, listing and
 * deleting. Each action logs its inputs, and for some actions runs a synchronous argument check,
 * then hands a lambda that calls one injected service to a base-class helper
 * (AspectFuncRequestAsync, AspectActionRequestAsync, AspectFileRequestAsync) together with the
 * action name and controllerName. The services are read-only fields set once in the constructor
 * and shared by all actions. GetAllXmlXbrlFiles and ValidateReportById build their responses
 * themselves, choosing status codes from the service result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using XBRLConverter.Assertion.EvaluationResults;
using ValidationResult = XBRLConverter.Assertion.EvaluationResults.ValidationResult;
using XBRLCore.Infrastructure;
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.DTO;
using XBRLCoreService.DTO.CreateUploadReport;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Export;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;
using XBRLCoreService.UnitsStore;

namespace XBRLCore.Controllers
{
    /// <summary>
    /// With [ApiController], requests whose [Required] parameters or DataAnnotations fail model
    /// validation are answered with 400 before the action body runs. The route template yields
    /// paths such as api/Document/Create, because the [controller] token drops the "Controller"
    /// suffix and [action] is the method name.
    /// </summary>
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class DocumentController : BaseController<DocumentController>
    {
        /// <summary>
        /// Each service is injected once per controller instance and only read afterwards; every
        /// action reaches its domain logic through exactly one of these fields.
        /// </summary>
        private readonly IUpdaterService updaterService;
        private readonly IReportService reportService;
        private readonly IOpenerService openerService;
        private readonly IValidationService validationService;
        private readonly IImportService importService;
        private readonly IMatrixExportService matrixExportService;
        private readonly IReportCleanupService reportCleanup;
     
        #region Конструктор

        /// <summary>
        /// The logger goes to the base controller, which exposes it as Logger; the remaining
        /// parameters are resolved by dependency injection.
        /// </summary>
        public DocumentController(ILogger<DocumentController> logger,
            IReportService reportService,
            IOpenerService openerService,
            IUpdaterService updaterService,
            IValidationService validationService,
            IImportService importService,
            IReportCleanupService reportCleanup,
            IMatrixExportService matrixExportService) : base(logger)
        {
            this.matrixExportService = matrixExportService;
            this.importService = importService;
            this.updaterService = updaterService;
            this.openerService = openerService;
            this.reportService = reportService;
            this.validationService = validationService;
            this.reportCleanup = reportCleanup;
        }

        #endregion

        /// <summary>
        /// This literal is passed to every base helper call as the controller label. It is a plain
        /// string, so renaming the class leaves it unchanged.
        /// </summary>
        private readonly string controllerName = "DocumentController";

        /// <summary>
        /// Все возможные единицы измерения
        /// </summary>
        [HttpGet]
        public IEnumerable<string> AllUnits() =>
            UnitsLoader.AllUnits.Select(x => x.Key);

        /// <summary>
        /// Создание отчета
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Create([FromForm] CreateReportDTO createReportDTO)
        {
            // The whole DTO is serialized into the log entry before any date check, so invalid
            // requests are logged too.
            Logger.LogInformation("Создание отчета. " + createReportDTO.ToJson());

            // The checker returns a result only when a date field is invalid. In that case `??`
            // returns it immediately and CreateAsync is never called; a null result falls through
            // to the service call, whose string result goes through the base helper.
            return ArgumentCheckerHelper.Instance.CheckInvalidDateFields(createReportDTO) ??
                   await AspectFuncRequestAsync<string>(nameof(Create), controllerName,
                       async state => await reportService.CreateAsync(createReportDTO));
        }

        /// <summary>
        /// Установить единицы измерения для отчета
        /// </summary>
        [Obsolete]
        [HttpPost]
        public async Task<IActionResult> SetUnits([Required] string reportId,
            [Required, FromBody] Dictionary<CellDataType, CellDataTypeValue> cellDataTypeValue)
        {
            // This action has no log entry of its own and no date check; the dictionary from the
            // body is forwarded to the report service unchanged.
            return await AspectActionRequestAsync(
                async () => { await reportService.SetUnitsAsync(reportId, cellDataTypeValue); }, controllerName);
        }

        /// <summary>
        /// Загрузка отчета
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> UploadFile([Required] IFormFile report, [FromForm] UploadReportDTO uploadReportDTO)
        {
            // Only the DTO is logged here; the uploaded file's content is not part of the message.
            Logger.LogInformation("Загрузка отчета. " + uploadReportDTO.ToJson());

            // OpenReadStream is called inside the lambda, so the file stream is opened only after
            // the date check has passed. A failing check returns its result without touching the
            // file.
            return ArgumentCheckerHelper.Instance.CheckInvalidDateFields(uploadReportDTO) ??
                   await AspectFuncRequestAsync<ReportMetadata>(nameof(UploadFile), controllerName,
                       async state => await reportService.UploadFileAsync(report.OpenReadStream(), uploadReportDTO));
        }

        /// <summary>
        /// Загрузка отчета в формате xml. 
        /// </summary>
        /// <returns>Идентификатор созданного отчета</returns>
        [HttpPost]
        public async Task<IActionResult> UploadStream([Required, FromQuery] string refPeriodEnd, [FromQuery] string refPeriodStart, [FromQuery] string predefinedId)
        {
            // The three query values are logged as received, including a null refPeriodStart or
            // predefinedId.
            Logger.LogInformation($"Загрузка отчета через Stream. refPeriodEnd={refPeriodEnd}; refPeriodStart={refPeriodStart}; predefinedId={predefinedId}");

            // Only refPeriodEnd is checked; refPeriodStart and predefinedId may be absent and are
            // passed on as null. The service receives the raw HttpContext.Request, because the
            // report XML comes in the request body and is not bound to any parameter.
            return ArgumentCheckerHelper.Instance.CheckInvalidReportData(refPeriodEnd) ??
                   await AspectFuncRequestAsync<string>(nameof(UploadStream), controllerName,
                       async state => await reportService.UploadStreamAsync(HttpContext.Request, refPeriodEnd, refPeriodStart, predefinedId));
        }

        /// <summary>
        /// ! Устарел. Перейти на /UploadFile. 
        /// Загрузка отчета
        /// </summary>
        [Obsolete]
        [HttpPost]
        public async Task<IActionResult> Upload([Required] string report, [FromForm] UploadReportDTO uploadReportDTO) =>
            await AspectFuncRequestAsync<string>(nameof(Upload), controllerName,
                async state => await reportService.UploadAsync(report, uploadReportDTO));

        /// <summary>
        /// Универсальный импорт (Excel, XBRL, Новый формат таблиц)
        /// </summary>
        [HttpPost]
        [CustomLogReportId]
        public async Task<IActionResult> Import([FromForm] ImportFileDto importDTO)
        {
            // The import DTO is logged in full; the [CustomLogReportId] attribute on this action
            // is applied separately, outside this method body.
            Logger.LogInformation("Импорт отчета. " + importDTO.ToJson());

            // Unlike Create and Upload, the helper's state object is forwarded to the import
            // service. Any per-request state the helper supplies therefore reaches the import.
            return await AspectFuncRequestAsync<IEnumerable<string>>(nameof(Import), controllerName,
                async state => await importService.ImportReportAsync(importDTO, state));
        }

        /// <summary>
        /// Импортирует отчет из потока
        /// </summary>
        /// <param name="reportId">ИД отчета</param>
        /// <param name="rewrite">Перезаписать существующие данные</param>        
        [HttpPost]
        [CustomLogReportId]
        public async Task<IActionResult> ImportStream([Required, FromQuery] string reportId,
            [Required, FromQuery] bool rewrite)
        {
            // Only the query values are logged, because the payload is the unread request body.
            Logger.LogInformation($"Импорт отчета ImportStream. reportId={reportId}; rewrite={rewrite}");

            // HttpContext.Request.Body is passed as a live stream, so the service must read it
            // within this request. rewrite decides whether existing report data is overwritten.
            return await AspectFuncRequestAsync<IEnumerable<string>>(nameof(ImportStream), controllerName,
                async state => await importService.ImportStreamAsync(HttpContext.Request.Body, reportId, rewrite, state));
        }

        /// <summary>
        /// Импорт отчетов из компонента Данные в компонент Таблицы
        /// </summary>
        [HttpPost]
        [CustomLogReportId]
        public async Task<IActionResult> ImportReports([Required, FromQuery] string reportId, [Required, FromBody] string[] importedReportIds)
        {
            // The ids come from the JSON body as an array and are logged before the import starts.
            Logger.LogInformation("Импорт отчетов ImportReports. reportId=" + reportId + "; importedReportIds=" + importedReportIds.ToJson());

            // The service returns a sequence of strings, which the base helper turns into the
            // response for the caller.
            return await AspectFuncRequestAsync<IEnumerable<string>>(nameof(ImportReports), controllerName,
                async state => await importService.ImportReportsAsync(reportId, importedReportIds, state));
        }

        /// <summary>
        /// Создает консолидированный отчет из выбранного списка
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Сonsolidated([Required, FromQuery] string reportId, [FromBody] string[] reports)
        {
            // reports has no [Required], so whatever the body binds to is logged and passed on as
            // is.
            Logger.LogInformation("Создание консолидированного отчета. reportId=" + reportId + "; reports=" + reports.ToJson());

            // The path and body values are wrapped in a ConsolidatedDTO, the same shape Summary
            // builds, but they are sent to a different import method. The state object is
            // forwarded as well.
            return await AspectFuncRequestAsync<IEnumerable<string>>(nameof(Сonsolidated), controllerName,
                async state => await importService.ConsoidatedAsync(new ConsolidatedDTO()
                {
                    ReportId = reportId,
                    ImportedReportsIds = reports
                }, state));
        }

        /// <summary>
        /// Создает сводный отчет из выбранного списка
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Summary([Required, FromQuery] string reportId, [FromBody] string[] reports)
        {
            // Same inputs as the consolidated action; only the service method called below
            // differs.
            Logger.LogInformation("Создание сводного отчета. reportId=" + reportId + "; reports=" + reports.ToJson());

            // Builds the same ConsolidatedDTO (ReportId plus ImportedReportsIds) but hands it to
            // SummaryAsync, so the two actions differ only in the service method they call.
            return await AspectFuncRequestAsync<IEnumerable<string>>(nameof(Summary), controllerName,
                async state => await importService.SummaryAsync(new ConsolidatedDTO()
                {
                    ReportId = reportId,
                    ImportedReportsIds = reports
                }, state));
        }

        /// <summary>
        /// Импортировать единицы измерения в отчет
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="rewrite">Перезаписать данные</param>
        /// <param name="units">Словарь ID:единица измерения</param>
        [HttpPost]
        [Obsolete]
        public async Task<IActionResult> ImportUnits([Required, FromQuery] string reportId, [FromQuery] bool rewrite,
            [FromBody] Dictionary<string, string> units) =>
            await AspectActionRequestAsync(async () =>
            {
                // There is no log entry for this call; the unit dictionary keyed by id goes
                // straight to the import service with the rewrite flag.
                await importService.ImportUnitsAsync(reportId, rewrite, units);
            }, controllerName);

        /// <summary>
        /// Получить первую таблицу
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        [HttpGet]
        public async Task<IActionResult> First([Required] string reportId)
        {
            // Only the report id is needed; which table counts as first is decided by the opener
            // service.
            Logger.LogInformation("Открытие первого раздела отчета. reportId=" + reportId);

            // The state object from the helper is forwarded to the opener, as in every Open*
            // action.
            return await AspectFuncRequestAsync<TreeBasedTable>(nameof(First), controllerName,
                async state => await openerService.FirstAsync(reportId, state));
        }

        /// <summary>
        /// Получить таблицу по заданному ролю
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="roleName">Название раздела</param>
        [HttpGet]
        [CustomLogReportId]
        public async Task<IActionResult> Open([Required] string reportId, [Required] string roleName)
        {
            // This GET variant takes a single role and no linked roles.
            Logger.LogInformation("Открытие раздела отчета. reportId=" + reportId + "; roleName=" + roleName);

            // null is passed as the linked-role list, which separates this overload from the POST
            // Open. Both share the route name Open and are told apart by HTTP verb.
            return await AspectFuncRequestAsync<TreeBasedTable>(nameof(Open), controllerName,
                async state => await openerService.OpenAsync(reportId, roleName, null, state));
        }

        /// <summary>
        /// Получить таблицу по заданному ролю
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="roleName">Основной раздел</param>
        /// <param name="roleNames">Линкованные разделы</param>
        [HttpPost]
        [CustomLogReportId]
        [LogReportMetadata]
        public async Task<IActionResult> Open([Required] string reportId, [Required] string roleName, [Required, FromBody] string[] roleNames)
        {
            // The POST variant logs the main role and the linked roles from the body.
            Logger.LogInformation($"Открытие раздела отчета. reportId={reportId}; roleName={roleName}; roleNames={roleNames.ToJson()}");

            // Passes the body's linked roles where the GET overload passes null, so the service
            // opens the main role together with its linked roles.
            return await AspectFuncRequestAsync<TreeBasedTable>(nameof(Open), controllerName,
                async state => await openerService.OpenAsync(reportId, roleName, roleNames, state));
        }

        /// <summary>
        /// Получить таблицы по заданному ролю
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="roleNames">Список названий разделов</param>
        [HttpPost]
        public async Task<IActionResult> OpenRoles([Required] string reportId, [Required, FromBody] string[] roleNames)
        {
            // The requested role names come from the JSON body.
            Logger.LogInformation("Открытие разделов отчета. reportId=" + reportId + "; roleNames=" + roleNames.ToJson());

            // The opener returns a sequence that ToListAsync materializes into a List, so the
            // helper receives a fully built list rather than a lazy sequence.
            return await AspectFuncRequestAsync<List<TreeBasedTable>>(nameof(OpenRoles), controllerName,
                async state => await openerService.OpenRolesAsync(reportId, roleNames, state).ToListAsync());
        }

        /// <summary>
        /// Получить все таблицы
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        [HttpGet]
        public async Task<IActionResult> OpenAllRoles([Required] string reportId)
        {
            // No roles are given; the opener service picks every table of the report.
            Logger.LogInformation("Открытие всех разделов отчета. reportId=" + reportId);

            // As in OpenRoles, the sequence is materialized before the helper builds the response.
            return await AspectFuncRequestAsync<List<TreeBasedTable>>(nameof(OpenAllRoles), controllerName,
                async state => await openerService.OpenAllRolesAsync(reportId, state).ToListAsync());
        }

        /// <summary>
        /// Обновить отчет
        /// </summary>
        [HttpPost]
        [CustomLogReportId]
        public async Task<IActionResult> Update([Required] string reportId, [FromBody] XBRLCoreDomain.Report.UpdatedReport updatedReport)
        {
            // Only the id is logged; the updated report body is not written to the log.
            Logger.LogInformation("Обновление отчета reportId=" + reportId);

            // The action helper returns no payload; success or failure is the only result the
            // client gets.
            return await AspectActionRequestAsync(async () =>
            {
                // The whole UpdatedReport from the body is handed to the updater service for this
                // reportId.
                await updaterService.UpdateAsync(reportId, updatedReport);
            }, controllerName);
        }

        /// <summary>
        /// Получение файла в формате XBRL-XML
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        [HttpGet]
        [CustomLogReportId]
        public async Task<IActionResult> GetXmlXbrlFile([Required] string reportId)
        {
            // Logged before the export starts, so a failed export still leaves this entry.
            Logger.LogInformation("Выгрузка отчета в формате XBRL-XML reportId=" + reportId);

            // The exported content is sent as a file whose name is the report id plus ".xml", for
            // example report id r1 gives r1.xml.
            return await AspectFileRequestAsync(async () => await reportService.ExportXbrlAsync(reportId), $"{reportId}.xml",
                controllerName);
        }

        /// <summary>
        /// Exports every report matching mask and date as one zip archive. This action calls the
        /// service directly instead of going through a base helper, so it sets the status code
        /// itself.
        /// </summary>
        [HttpGet]
        [CustomLogReportId]
        public async Task<IActionResult> GetAllXmlXbrlFiles([Required] ReportMask mask,
            [Required] DateTime date)
        {
            // The date is logged in yyyy-MM-dd form, without its time part.
            Logger.LogInformation($"Массовая выгрузка XBRL. mask={mask}, date={date:yyyy-MM-dd}");

            // The result carries both the archive stream and a warnings collection.
            var result = await reportService.ExportAllAsync(mask, date);

            // Any warning, even one, changes the response status; no warnings leaves the default
            // 200.
            if (result.Warnings.Any())
            {
                // 207 is set on Response before the file result is returned, so the client still
                // gets the zip. The warning texts themselves are not placed in the response.
                Response.StatusCode = 207; // Multi-Status: частичный успех с предупреждениями
            }

            // FileStreamResult disposes the stream after writing it. The file name combines the
            // date as yyyyMMdd with the mask, for example XBRL_ followed by the eight date digits,
            // an underscore, the mask and ".zip".
            return File(result.resultStream, "application/zip", $"XBRL_{date:yyyyMMdd}_{mask}.zip");
        }

        /// <summary>
        /// Получение XSD схемы для отчета
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        [HttpGet]
        public async Task<IActionResult> GetXsdTax([Required] string reportId)
        {
            // Logs the request before the schema is fetched.
            Logger.LogInformation("Выгрузка XSD схема для отчета reportId=" + reportId);

            // The schema is returned as a file named after the report id with an .xsd extension.
            return await AspectFileRequestAsync(async () => await reportService.GetXsdTax(reportId), $"{reportId}.xsd",
                controllerName);
        }

        /// <summary>
        /// Получить список отчетов
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List()
        {
            // The list takes no filter; every report the service returns is sent.
            Logger.LogInformation("Получение списка отчетов");
            
            // The helper's state argument is not used by this service call.
            return await AspectFuncRequestAsync<IEnumerable<ReportDescription>>(nameof(List), controllerName,
                async state => await reportService.ListAsync());
        }

        /// <summary>
        /// Информация об отчете
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Info([Required] string reportId)
        {
            // Logs the requested id before the lookup runs.
            Logger.LogInformation("Получение информации об отчете reportId=" + reportId);

            // Returns the service's ReportDescription for this id through the same helper as List.
            return await AspectFuncRequestAsync<ReportDescription>(nameof(Info), controllerName,
                async state => await reportService.InfoAsync(reportId));
        }
        
        /// <summary>
        /// Получить список разделов в отчете.
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="roleName">Название раздела</param>
        /// <param name="LinkedRoles">Отобразить список с линкованными разделами (да/нет)</param>
        [HttpPost]
        public async Task<IActionResult> RoleList([Required] string reportId, [FromBody] string[] roleName, [FromQuery] bool LinkedRoles = false)
        {
            // roleName is an array from the body despite its singular name, and LinkedRoles
            // defaults to false when it is absent from the query.
            Logger.LogInformation($"Получение списка разделов отчета reportId={reportId}; LinkedRoles={LinkedRoles}; roleName={roleName.ToJson()}");

            // The helper receives the literal "RolesList" as the action name, not
            // nameof(RoleList), so that name differs from the route's action name.
            return await AspectFuncRequestAsync<IEnumerable<Role>>("RolesList", controllerName,
                async state => await reportService.GetRolesListAsync(reportId, roleName, LinkedRoles));
        }

        /// <summary>
        /// Удалить отчет по Id
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        [HttpGet]
        public async Task<IActionResult> Delete([Required] string reportId)
        {
            // Deletion runs on a GET request; only the report id is needed.
            Logger.LogInformation("Удаление отчета reportId=" + reportId);

            // The action helper carries no payload back; the client learns only whether deletion
            // completed.
            return await AspectActionRequestAsync(async () =>
            {
                // Removal of the report is delegated entirely to the report service.
                await reportService.DeleteAsync(reportId);
            }, controllerName);
        }

        /// <summary>
        /// Валидация полученного отчета
        /// </summary>
        /// <param name="hideVariable">Использовать переменные в результатах</param>
        /// <param name="showNotifications">Выводить информационные сообщения</param>
        /// <param name="showLabels">Показывать названия в результатах</param>        
        [HttpGet]
        [Obsolete]
        public async Task<IActionResult> Validate([Required] string fileName, bool hideVariable, bool showNotifications, bool showLabels)
            => await AspectFuncRequestAsync<List<AssertionEvaluationResult>>(nameof(Validate), controllerName, async state =>
            {
                // The service gets a file name and the three display flags. Only the Errors part
                // of its result is returned below.
                var result = await validationService.ValidateAsync(fileName, hideVariable, showNotifications, showLabels);

                // Anything else in the validation result besides Errors is dropped from the
                // response.
                return result.Errors;
            });

        /// <summary>
        /// Валидация полученного отчета
        /// </summary>
        /// <param name="hideVariable">Использовать переменные в результатах</param>
        /// <param name="showNotifications">Выводить информационные сообщения</param>
        /// <param name="showLabels">Показывать названия в результатах</param>        
        [HttpPost]
        public async Task<IActionResult> ValidateFile([Required] IFormFile report, bool hideVariable, bool showNotifications, bool showLabels)
        {
            // The form-file object itself is serialized into the log next to the three flags.
            Logger.LogInformation($"Валидация файла отчета report={report.ToJson()}; hideVariable={hideVariable}; showNotifications={showNotifications}; showLabels={showLabels}");

            // The uploaded IFormFile is passed to the validation service as is, not as an opened
            // stream.
            return await AspectFuncRequestAsync<List<AssertionEvaluationResult>>(nameof(ValidateFile), controllerName, async state =>
            {
                // The same three flags as ValidateById shape how the service formats its results.
                var result = await validationService.ValidateAsync(report, hideVariable, showNotifications, showLabels);
            
                // As in Validate, only the error list becomes the response body.
                return result.Errors;
            });
        }

        /// <summary>
        /// Валидация полученного отчета
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="hideVariable">Использовать переменные в результатах</param>
        /// <param name="showNotifications">Выводить информационные сообщения</param>
        /// <param name="showLabels">Показывать названия в результатах</param>        
        [HttpGet]
        public async Task<IActionResult> ValidateById([Required] string reportId, bool hideVariable, bool showNotifications, bool showLabels)
        {
            // Same flags as ValidateFile, but the report is found by its stored id.
            Logger.LogInformation($"Валидация отчета по идетификатору reportId={reportId}; hideVariable={hideVariable}; showNotifications={showNotifications}; showLabels={showLabels}");

            // The response body comes from the helper, so the status code is chosen there, not
            // from the validation outcome.
            return await AspectFuncRequestAsync<List<AssertionEvaluationResult>>(nameof(ValidateById), controllerName, async state =>
            {
                // Validates the stored report by id with the three display flags.
                var result = await validationService.ValidateByIdAsync(reportId, hideVariable, showNotifications, showLabels);
                
                // Only the error list is returned; warnings folded into the result object are not
                // shown here.
                return result.Errors;
            });
        }
        
        /// <summary>
        /// Валидация полученного отчета
        /// </summary>
        /// <param name="reportId">Идентификатор отчета</param>
        /// <param name="hideVariable">Использовать переменные в результатах</param>
        /// <param name="showNotifications">Выводить информационные сообщения</param>
        /// <param name="showLabels">Показывать названия в результатах</param>        
        [HttpGet]
        public async Task<IActionResult> ValidateReportById([Required] string reportId, bool hideVariable, bool showNotifications, bool showLabels)
        {
            // Same inputs as ValidateById; this variant maps the outcome to an HTTP status itself.
            Logger.LogInformation($"Валидация отчета по идетификатору (ValidateReportById) reportId={reportId}; hideVariable={hideVariable}; showNotifications={showNotifications}; showLabels={showLabels}");

            // The WithoutHttpCode helper returns the ValidationResult itself instead of an action
            // result, so this method can inspect HasErrors and HasWarnings.
            var result = await AspectFuncRequestWithoutHttpCodeAsync<ValidationResult>(nameof(ValidateReportById), controllerName, async state =>
            {
                // Calls the same service method as ValidateById; only the response handling below
                // differs.
                return await validationService.ValidateByIdAsync(reportId, hideVariable, showNotifications, showLabels);
            });

            // The body is always the Errors list, whatever status is set below.
            var objectResult = new ObjectResult(result.Errors);

            // Errors take precedence over warnings: a result with both gets 409 Conflict, one with
            // warnings only gets 422 Unprocessable Entity. With neither, StatusCode stays unset
            // and the response goes out as 200.
            if (result.HasErrors)
                objectResult.StatusCode = (int)HttpStatusCode.Conflict;
            else if (result.HasWarnings)
                objectResult.StatusCode = (int)HttpStatusCode.UnprocessableEntity;

            // Returns the error list with the status chosen above.
            return objectResult;
        }

        /// <summary>
        /// Функция формирования матрицы значений отчета данных.
        /// </summary>
        /// <param name="reportId">Идентификатор отчета данных.</param>
        [HttpPost]
        public async Task<IActionResult> MatrixExport([Required] string reportId,
            [Required] List<string> concatenations, [RegularExpression("^[.,]$", ErrorMessage = "decimalSeparator должен быть '.' или ','.")] string decimalSeparator = ".")
            => await AspectFuncRequestAsync(nameof(MatrixExport), controllerName,
                async state => await matrixExportService.ExportAsync(reportId, concatenations, decimalSeparator));

        /// <summary>
        /// Очистка данных отчета
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Clear([Required] string reportId)
        {
            // Logs the id before the report's data is cleared.
            Logger.LogInformation("Очистка данных отчета reportId=" + reportId + ";");

            // Clearing goes through the action helper, so the client gets no payload back.
            return await AspectActionRequestAsync(
                async () => await reportService.ClearAsync(reportId), controllerName);
        }

        /// <summary>
        /// Проверка на наличие отчетов из переданного набора
        /// </summary>
        /// <param name="packageIds"> Коллекция идентификаторов пакетов отчетов.</param>
        /// <returns>Список из существующих отчетов, отчетов с ошибками и нейтральным статусом.</returns>
        [HttpGet]
        public async Task<IActionResult> ExistenceCheck([FromQuery] string[] packageIds)
        {
            // packageIds binds from repeated query keys, for example packageIds=a&packageIds=b
            // gives an array of two.
            Logger.LogInformation("Проверка на наличие отчетов из переданного набора " + 
                                  " packageIds=" + packageIds.ToJson() + ";");

            // The service returns the ids split by existence status, and the helper passes that
            // result on unchanged.
            return await AspectFuncRequestAsync(nameof(ExistenceCheck), controllerName,
                async state => await reportService.GetExistingReportsAsync(packageIds));
        }

        /// <summary>
        /// Удаление отчетов по маске и дате
        /// </summary>
        [HttpDelete]
        public async Task<IActionResult> DeleteAll(
            [Required] ReportMask mask, [Required] DateTime date) =>
                                                await AspectActionRequestAsync(
                                                async () =>
                                                    await reportService.DeleteAllAsync(mask, date), controllerName);

        /// <summary>
        /// Удаление группы отчетов
        /// </summary>
        [HttpDelete]
        public async Task<IActionResult> DeleteBatch(string[] ids)
        {
            // The ids are serialized into the log before the deletion runs.
            Logger.LogInformation("Удаление группы отчетов=" + ids.ToJson() + ";");

            // Unlike Delete, this uses the function helper, so whatever DeleteBatchAsync returns
            // is sent back to the caller.
            return await AspectFuncRequestAsync(nameof(DeleteBatch), controllerName,
                async state => await reportService.DeleteBatchAsync(ids));
        }

        /// <summary>
        /// The disk-space check is synchronous, so Task.FromResult wraps its result in a completed
        /// task to fit the task-returning delegate the action helper expects.
        /// </summary>
        [HttpGet]
        [Obsolete]
        public async Task<IActionResult> CheckDisk() => await AspectActionRequestAsync(
            () =>
                Task.FromResult(reportCleanup.ShouldRunCleanupBasedOnDiskSpace()), controllerName);
    }
}
