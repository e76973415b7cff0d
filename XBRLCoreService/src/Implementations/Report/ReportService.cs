/*
 * Manages reports in ReportFileStorage, where each id names a folder holding a body and a separate
 * description. Creating a report saves a Report, and that save also writes its description.
 * Uploading parses an XBRL instance, resolves the taxonomy version, passes the instance to the
 * transform service and then saves only the description, including the UASD mark. Export writes
 * XBRL through the report data service. Batch operations select reports by mask and creation day
 * from the stored descriptions.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using XBRLCoreDomain;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreException.Exceptions;
using XBRLCoreService.DTO;
using XBRLCoreService.DTO.CreateUploadReport;
using XBRLCoreService.Helpers;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Utilities;
using XBRLInstance.Factory;

namespace XBRLCoreService.Implementations.Report;

using Report = XBRLCoreDomain.Report.Report;

/// <summary>
/// Отчеты: создание, загрузка из XBRL, выгрузка, список, удаление. Каждый отчет хранится в
/// reports/{id}: тело (Report) и описание (ReportDescription) отдельно.
/// </summary>
public class ReportService : IReportService
{
    /// <summary>
    /// When this storage saves a Report, it writes both the body and the description.
    /// </summary>
    private readonly ReportFileStorage reportStorage;
    private readonly IEvaluatorService evaluatorService;
    private readonly ITransformService transformService;
    private readonly IReportDataService reportDataService;
    private readonly IStructureTableService structureTableService;
    private readonly ILogger<ReportService> logger;
    private readonly InstanceProvider instanceProvider = new InstanceProvider();

    public ReportService(ReportFileStorage reportStorage, IEvaluatorService evaluatorService, ITransformService transformService,
        IReportDataService reportDataService, IStructureTableService structureTableService, ILogger<ReportService> logger)
    {
        this.reportStorage = reportStorage;
        this.evaluatorService = evaluatorService;
        this.transformService = transformService;
        this.reportDataService = reportDataService;
        this.structureTableService = structureTableService;
        this.logger = logger;
    }

    public async Task<string> CreateAsync(CreateReportDTO createReportDTO)
    {
        // A new report starts with empty data, and a null Parameters becomes an empty dictionary.
        // The taxonomy version is resolved from the entry point before the report is saved.
        var report = new Report
        {
            Id = NewId(createReportDTO.PredefinedId),
            Identifier = createReportDTO.Identifier,
            EntryPoint = createReportDTO.EntryPoint,
            ContextPeriod = createReportDTO.ContextPeriod,
            Parameters = createReportDTO.Parameters ?? new(),
            TaxonomyVersion = await evaluatorService.EvaluateTaxonomyAsync(createReportDTO.EntryPoint),
            CreationDate = DateTime.Now,
            Data = new(),
        };
        // The report keeps the units it is created with unless the request sends a non-null Units.
        if (createReportDTO.Units != null)
        {
            report.Units = createReportDTO.Units;
        }

        // This single save writes both files of the new report.
        await reportStorage.SaveObjectAsync(report, report.Id);
        return report.Id;
    }

    public async Task SetUnitsAsync(string reportId, Dictionary<CellDataType, CellDataTypeValue> cellDataTypeValue)
    {
        // An unknown id throws NotFound here, before anything is merged.
        var report = await reportStorage.FindObjectAsync<Report>(reportId);
        // Types not sent keep their values, because export falls back to every cell data type.
        report.CellDataTypeValue.Merge(cellDataTypeValue);
        await reportStorage.SaveObjectAsync(report, reportId);
    }

    public async Task<ReportMetadata> UploadFileAsync(Stream xbrl, UploadReportDTO uploadReportDTO)
    {
        var (id, warnings) = await UploadInstanceAsync(xbrl, uploadReportDTO.PredefinedId, uploadReportDTO.ContextPeriod,
            uploadReportDTO.Parameters, uploadReportDTO.CheckMembership);
        return new ReportMetadata(id, warnings);
    }

    public async Task<string> UploadStreamAsync(HttpRequest request, string refPeriodEnd, string refPeriodStart, string predefinedId)
    {
        // Same parameter names as the period bounds of StructureTablesWithUTAsync.
        var parameters = new Dictionary<string, string> { { "refPeriodEnd", refPeriodEnd } };
        // A null or empty start adds no RegStartDurYear, so only refPeriodEnd is passed.
        if (!string.IsNullOrEmpty(refPeriodStart))
        {
            parameters["RegStartDurYear"] = refPeriodStart;
        }

        // Uploads through this route never check membership and carry no context period.
        return (await UploadInstanceAsync(request.Body, predefinedId, null, parameters, false)).id;
    }

    public async Task<string> UploadAsync(string report, UploadReportDTO uploadReportDTO)
    {
        // The file is read through IOProvider, and the stream is disposed once the upload returns.
        using var stream = await IOProvider.IO.ReadAsync(report);
        return (await UploadInstanceAsync(stream, uploadReportDTO.PredefinedId, uploadReportDTO.ContextPeriod,
            uploadReportDTO.Parameters, uploadReportDTO.CheckMembership)).id;
    }

    /// <summary>
    /// The instance is written straight to the report file by TransformService; only the
    /// description (with the UASD mark of the file) is saved here.
    /// </summary>
    private async Task<(string id, IEnumerable<string> warnings)> UploadInstanceAsync(Stream xbrl, string predefinedId,
        ContextPeriod contextPeriod, Dictionary<string, string> parameters, bool checkMembership)
    {
        // The UASD mark is read after loading by rewinding, so the body is buffered when it cannot seek.
        var stream = xbrl;
        if (!xbrl.CanSeek)
        {
            stream = new MemoryStream();
            await xbrl.CopyToAsync(stream);
            // The copy is rewound so the parser reads it from the start.
            stream.Position = 0;
        }

        // The finally block disposes only a buffer made here; the caller's stream stays with the
        // caller.
        try
        {
            var instance = instanceProvider.LoadFromStream(stream);
            // Identifier comes from the entity of the first context, so an instance with no
            // contexts gives a null identifier. EntryPoint is the schemaRef href.
            var report = new Report
            {
                Id = NewId(predefinedId),
                Identifier = instance.Contexts.FirstOrDefault()?.Entity?.Identifier,
                EntryPoint = instance.SchemaReference.Href,
                ContextPeriod = contextPeriod,
                Parameters = parameters ?? new(),
                CreationDate = DateTime.Now,
            };
            // The version is part of the report file header, so it is found before the transform.
            report.TaxonomyVersion = await evaluatorService.EvaluateTaxonomyAsync(report.EntryPoint);

            // The returned warnings go back to the caller unchanged.
            var warnings = await transformService.TransformInstanceToReportAsync(instance, report, checkMembership);
            // The mark is read from the same stream after parsing, which is why the stream must be
            // able to seek. A stream with no mark leaves UasdComment null.
            report.UasdComment = Utility.UasdMarkReader(stream)?.Raw;
            // The report is saved as a plain description, so ReportFileStorage writes only the
            // description and the body file stays untouched.
            await reportStorage.SaveObjectAsync(ReportFileStorage.DescriptionOf(report, report.UasdComment), report.Id);

            return (report.Id, warnings);
        }
        finally
        {
            if (stream != xbrl)
            {
                await stream.DisposeAsync();
            }
        }
    }

    public async Task<Stream> ExportXbrlAsync(string reportId)
    {
        // Existence is checked on the body file before any output is written.
        if (!await reportStorage.ObjectExists<Report>(reportId))
        {
            throw new ReportException(HttpStatusCode.NotFound, $"Не найден отчет с id={reportId}");
        }

        // The stream is rewound and returned, and the caller owns it from then on.
        var stream = new MemoryStream();
        await reportDataService.WriteXbrlFromJsonAsync(reportId, stream);
        stream.Position = 0;
        return stream;
    }

    public Task<Stream> GetXbrlXmlReportAsync(string reportId) => ExportXbrlAsync(reportId);

    /// <summary>
    /// Выгружает отчеты маски, созданные в указанный день; отчеты, которые не удалось выгрузить, попадают в предупреждения
    /// </summary>
    public async Task<(Stream resultStream, ICollection<string> Warnings)> ExportAllAsync(ReportMask mask, DateTime date)
    {
        // Dates are matched by calendar day, so a report created at any time on that day is
        // included.
        var warnings = new List<string>();
        var streams = new List<(string fileName, Stream stream)>();
        foreach (var description in await SelectAsync(mask, x => x.CreationDate.Date == date.Date))
        {
            // A failing report is logged and becomes a warning, so the remaining reports still
            // reach the archive.
            try
            {
                streams.Add(($"{description.Id}.xml", await ExportXbrlAsync(description.Id)));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка выгрузки отчета {reportId}", description.Id);
                warnings.Add($"Отчет {description.Id} не выгружен: {ex.Message}");
            }
        }

        // SaveStreamsToZip disposes every export stream. If nothing matched or every export
        // failed, the result is an empty archive.
        return (ArchiveHelper.SaveStreamsToZip(streams), warnings);
    }

    public async Task<Stream> GetXsdTax(string reportId)
    {
        // The XSD is looked up from the entry point in the stored description.
        var description = await reportStorage.FindObjectAsync<ReportDescription>(reportId);
        return await structureTableService.GetXsdTax(description.EntryPoint);
    }

    public async Task<IEnumerable<ReportDescription>> ListAsync()
    {
        // Reads the description from each report folder and skips folders that have no description
        // file.
        return await reportStorage.GetObjectsAsync<ReportDescription>().ToListAsync();
    }

    public async Task<ReportDescription> InfoAsync(string reportId)
    {
        return await reportStorage.FindObjectAsync<ReportDescription>(reportId);
    }

    /// <summary>
    /// Разделы точки входа отчета (все или перечисленные); с linkedRoles добавляются реестровые разделы, связанные с ними
    /// </summary>
    public async Task<IEnumerable<Role>> GetRolesListAsync(string reportId, string[] roleName, bool linkedRoles)
    {
        var description = await reportStorage.FindObjectAsync<ReportDescription>(reportId);
        var roles = (await structureTableService.GetRolesAsync(description.TaxonomyVersion, description.EntryPoint)).ToList();
        // A null or empty roleName keeps every role.
        var result = roleName?.Length > 0 ? roles.Where(x => roleName.Contains(x.Name)).ToList() : roles.ToList();

        if (linkedRoles)
        {
            // The loop runs over a copy because registry roles are appended to result inside it.
            // Roles added this way are not expanded in turn.
            foreach (var role in result.ToList())
            {
                // The table is built only to read its union controls.
                var table = await structureTableService.StructureTableAsync(description.TaxonomyVersion, description.EntryPoint, role, null, new());
                foreach (var unionControl in table.UnionControls)
                {
                    // Registry roles are looked up among all roles of the entry point, not only
                    // the requested ones. The Contains check prevents duplicates.
                    var reestrRole = roles.FirstOrDefault(x => x.Name == unionControl.ReestrRoleName);
                    if (reestrRole.Name != null && !result.Contains(reestrRole))
                    {
                        result.Add(reestrRole);
                    }
                }
            }
        }

        return result;
    }

    public async Task DeleteAsync(string reportId)
    {
        // A report counts as present when its folder exists, even if one of its files is missing.
        // The whole folder is deleted.
        var directory = IOProvider.IO.Combine(reportStorage.StoragePath, reportId);
        if (!await IOProvider.IO.DirectoryExistsAsync(directory))
        {
            throw new ReportException(HttpStatusCode.NotFound, $"Не найден отчет с id={reportId}");
        }

        await IOProvider.IO.DeleteDirectoryAsync(directory);
    }

    public async Task<IEnumerable<string>> DeleteBatchAsync(string[] ids)
    {
        var notDeleted = new List<string>();
        // A null list deletes nothing. Each failure, including NotFound, is logged and its id
        // returned, and the batch carries on.
        foreach (var id in ids ?? [])
        {
            try
            {
                await DeleteAsync(id);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Ошибка удаления отчета {reportId}", id);
                notDeleted.Add(id);
            }
        }

        return notDeleted;
    }

    /// <summary>
    /// Удаляет отчеты маски, созданные не позднее указанной даты
    /// </summary>
    public async Task DeleteAllAsync(ReportMask mask, DateTime date)
    {
        // This takes every report created on or before the given day. Unlike the batch delete, the
        // first failing delete stops the loop.
        foreach (var description in await SelectAsync(mask, x => x.CreationDate.Date <= date.Date))
        {
            await DeleteAsync(description.Id);
        }
    }

    public async Task ClearAsync(string reportId)
    {
        var report = await reportStorage.FindObjectAsync<Report>(reportId);
        // Cell data and open dimensions are reset, while the description fields, units and
        // parameters stay as they were.
        report.Data = new();
        report.OpenDimensions = new();
        await reportStorage.SaveObjectAsync(report, reportId);
    }

    /// <summary>
    /// Existing: the description and the body are stored; errors: only one of them is; neutral: neither.
    /// </summary>
    public async Task<ExistingReportsDTO> GetExistingReportsAsync(string[] packageIds)
    {
        var existing = new List<string>();
        var errors = new List<string>();
        var neutral = new List<string>();
        foreach (var id in packageIds ?? [])
        {
            // For example, an id that has a description but no body file lands in errors.
            var hasDescription = await reportStorage.ObjectExists<ReportDescription>(id);
            var hasBody = await reportStorage.ObjectExists<Report>(id);
            (hasDescription && hasBody ? existing : hasDescription || hasBody ? errors : neutral).Add(id);
        }

        return new ExistingReportsDTO(existing, errors, neutral);
    }

    private async Task<List<ReportDescription>> SelectAsync(ReportMask mask, Func<ReportDescription, bool> predicate)
    {
        // Descriptions without an id are dropped before the mask is applied, so Matches never
        // receives null.
        return (await ListAsync()).Where(x => x.Id != null && mask.Matches(x.Id) && predicate(x)).ToList();
    }

    private static string NewId(string predefinedId)
    {
        // A predefined id is used exactly as given, so creating or uploading with an id that
        // already exists writes into that report's folder.
        return string.IsNullOrEmpty(predefinedId) ? Guid.NewGuid().ToString() : predefinedId;
    }
}
