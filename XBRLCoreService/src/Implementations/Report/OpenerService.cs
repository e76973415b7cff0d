/*
 * Turns a stored report into tables ready for display. GetReportAsync loads the report body from
 * report storage and checks its taxonomy. The private OpenAsync then builds a table's structure
 * for one role, matches the report's data into it, and attaches one extra table for each union
 * control. The public entry points differ only in which roles they open and how. Progress is
 * reported step by step through the IState passed in.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using XBRLCoreDomain;
using XBRLCoreDomain.Controls;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.XRBL;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;
using XBRLCoreService.StateMachine;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Report;

public class OpenerService : IOpenerService
{
    private readonly ILogger<OpenerService> logger;
    private readonly IStorage reportStorage;
    private readonly IOpenMatcherService openMatcherService;
    private readonly IStructureTableService structureTableService;
    private readonly IStorage taxonomyStorage;
    private readonly IUnidataTemplatePreparator unidataTemplatePreparator;
    /// <summary>
    /// A single cleaner instance is shared by all union-control tasks that run at the same time
    /// inside OpenAsync.
    /// </summary>
    private readonly ReestrColumnCleaner reestrColumnCleaner = new();

    /// <summary>
    /// Both storage fields are resolved through the same IStorage interface with different
    /// implementation types, so report lookups and taxonomy lookups must not be swapped.
    /// </summary>
    public OpenerService(IServiceProvider serviceProvider)
    {
        structureTableService = serviceProvider.GetService<IStructureTableService, StructureTableService>();
        reportStorage = serviceProvider.GetService<IStorage, ReportFileStorage>();
        taxonomyStorage = serviceProvider.GetService<IStorage, TaxonomyFileStorage>();
        openMatcherService = serviceProvider.GetService<IOpenMatcherService, OpenMatcherService>();
        unidataTemplatePreparator = serviceProvider.GetService<IUnidataTemplatePreparator, UnidataTemplatePreparator>();
        logger = serviceProvider.GetService<ILogger<OpenerService>>();
    }

    /// <summary>
    /// Takes the first role of the report's taxonomy version and entry point. An empty roleNames
    /// filter means every union-control table gets matched.
    /// </summary>
    public async Task<TreeBasedTable> FirstAsync(string reportId, IState state)
    {
        global::XBRLCoreDomain.Report.Report report = await GetReportAsync(reportId, state);

        Role firstRole = (await structureTableService.GetRolesAsync(report.TaxonomyVersion, report.EntryPoint))
            .FirstOrDefault();
        if (firstRole == null)
            throw new InvalidOperationException(
                $"Роли не найдены для таксономии {report.TaxonomyVersion} и точки входа {report.EntryPoint}.");
        return await OpenAsync(report, firstRole.Name, Array.Empty<string>(), state);
    }

    public async Task<TreeBasedTable> OpenAsync(string reportId, string roleName, string[] roleNames, IState state)
    {
        global::XBRLCoreDomain.Report.Report report = await GetReportAsync(reportId, state);
        return await OpenAsync(report, roleName, roleNames, state);
    }

    /// <summary>
    /// Loads the report once, then opens its roles one after another. Each table is yielded as soon
    /// as it is built, so a caller can stop early without opening the remaining roles.
    /// </summary>
    public async IAsyncEnumerable<TreeBasedTable> OpenAllRolesAsync(string reportId, IState state)
    {
        global::XBRLCoreDomain.Report.Report report = await GetReportAsync(reportId, state);
        foreach (Role role in await structureTableService.GetRolesAsync(report.TaxonomyVersion, report.EntryPoint))
        {
            TreeBasedTable roleTable =
                await OpenAsync(report, role.Name, Array.Empty<string>(), state);
            yield return roleTable;
        }
    }

    public async IAsyncEnumerable<TreeBasedTable> OpenRolesAsync(
        string reportId, IEnumerable<string> roleNames, IState state)
    {
        global::XBRLCoreDomain.Report.Report report = await GetReportAsync(reportId, state);
        foreach (string roleName in roleNames)
        {
            TreeBasedTable? table = null;
            // A RoleCasheException only skips this role and enumeration continues. Any other
            // exception ends the whole enumeration.
            try
            {
                table = await OpenAsync(report, roleName, Array.Empty<string>(), state);
            }
            catch (RoleCasheException)
            {
            }

            if (table != null)
                yield return table;
        }
    }

    public async Task<global::XBRLCoreDomain.Report.Report> GetReportAsync(string reportId, IState state)
    {
        // The existence checks only write to the log. The method goes on to deserialize from the
        // stored file path either way.
        state.Next($"Поиск текущего отчета {reportId}");
        if (!await reportStorage.ObjectExists<ReportDescription>(reportId))
            logger.LogError("Не найдено описание отчета {reportId}", reportId);
        if (!await reportStorage.ObjectExists<global::XBRLCoreDomain.Report.Report>(reportId))
            logger.LogError("Не найдено тело отчета {reportId}", reportId);
        string reportFilePath =
            reportStorage.GetFileNameWithStoredData<global::XBRLCoreDomain.Report.Report>(reportId);
        global::XBRLCoreDomain.Report.Report report =
            await ObjectJsonSerializer.DeserializeAsync<global::XBRLCoreDomain.Report.Report>(reportFilePath);
        // Keeps the path the report was read from on the report object itself.
        report.SetSourceFilePath(reportFilePath);
        state.Next($"Проверка на наличие таксономии {report.TaxonomyVersion}");
        // The returned description is discarded; the call is made only as the taxonomy check
        // announced in the state message.
        await taxonomyStorage.FindObjectAsync<TaxonomyDescription>(report.TaxonomyVersion);
        return report;
    }

    private async Task<TreeBasedTable> OpenAsync(
        global::XBRLCoreDomain.Report.Report report, string roleName, string[] roleNames, IState state)
    {
        state.Next($"Загрузка структуры таблицы {roleName}");
        TreeBasedTable table = await structureTableService.StructureTableAsync(
            report.TaxonomyVersion, report.EntryPoint, (Role)roleName, report.ContextPeriod, report.Parameters);

        state.Next("Поиск совпадения");
        // Key flags are updated before matching, and the same order is repeated for each
        // union-control table below.
        unidataTemplatePreparator.UpdateHasKey(table, report);
        table = openMatcherService.Match(table, report, state);

        // A null or empty roleNames gives an empty set, which means match all. For example, with
        // roleNames ["A"] and union controls for roles A and B, A's table is matched but B's is
        // only structured and cleaned.
        HashSet<string> rolesForReestrFiler = roleNames?.Any() == true ? new HashSet<string>(roleNames) : new();
        // The union-control tasks below run concurrently under Task.WhenAll, and this lock lets
        // only one Match call run at a time against the shared report and state.
        object matchLock = new();
        // Task.WhenAll returns results in UnionControls order, so tables are added in that order
        // whatever order the tasks finish in.
        foreach (KeyValuePair<string, TreeBasedTable> keyValuePair in await Task.WhenAll(table.UnionControls.Select(
                     async (unionControl) =>
                     {
                         TreeBasedTable reestrTable =
                             await structureTableService.StructureTableAsync(
                                 report.TaxonomyVersion, report.EntryPoint, (Role)unionControl.ReestrRoleName,
                                 report.ContextPeriod, report.Parameters);
                         unidataTemplatePreparator.UpdateHasKey(reestrTable, report);
                         // Cleaning is limited to the column ids listed on the union control and
                         // happens before any matching.
                         reestrColumnCleaner.PrepareReestrTable(reestrTable, unionControl.ReestrColumnIds);

                         if (!rolesForReestrFiler.Any() || rolesForReestrFiler.Contains(unionControl.ReestrRoleName))
                             lock (matchLock)
                                 return new KeyValuePair<string, TreeBasedTable>(
                                     unionControl.Id, openMatcherService.Match(reestrTable, report, state));
                         return new KeyValuePair<string, TreeBasedTable>(unionControl.Id, reestrTable);
                     })))
            table.ReestrTables.Add(keyValuePair.Key, keyValuePair.Value);

        // The summary counts the main table's cell values against the number of report data
        // entries.
        state.AddInfo(
            $"Произведено связывание для {table.CellValues.Count} в отчете с {report.Data.Count} записями.");
        table.EntryPoint = report.EntryPoint;
        return table;
    }
}
