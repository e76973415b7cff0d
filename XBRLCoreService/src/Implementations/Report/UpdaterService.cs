/*
 * Loads a stored report, applies one batch of table edits to it, and recalculates it when the
 * table has calculated cells. It then drops empty facts and saves the report back. UpdateAsync is
 * the only entry point, and the table structure is rebuilt on each call from the report's entry
 * point, period and parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.Calculate.DimensionValue;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Calculate;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Report
{
    public class UpdaterService : IUpdaterService
    {
        private readonly IUpdateMatcherService updateMatcherService;
        private readonly IStructureTableService structureTableService;
        private readonly IStorage reportStorage;
        private readonly ICalculateIndicatorsService calculateIndicatorsService;

        private readonly string name = "UpdaterService";

        /// <summary>
        /// Dependencies are resolved from the provider once, at construction. The storage comes
        /// through a two-type GetService overload naming ReportFileStorage.
        /// </summary>
        public UpdaterService(IServiceProvider serviceProvider)
        {
            updateMatcherService = serviceProvider.GetService<IUpdateMatcherService>();
            structureTableService = serviceProvider.GetService<IStructureTableService>();
            reportStorage = serviceProvider.GetService<IStorage, ReportFileStorage>();
            calculateIndicatorsService = serviceProvider.GetService<ICalculateIndicatorsService>();
        }

        public async Task UpdateAsync(string reportId, XBRLCoreDomain.Report.UpdatedReport updatedReport)
        {
            // A null or empty header id among the updated open values rejects the whole request
            // with UnsupportedMediaType before the report is loaded.
            if (updatedReport.UpdatedOpenValues != null && updatedReport.UpdatedOpenValues.Keys.Any(string.IsNullOrEmpty))
            {
                throw new ReportException(System.Net.HttpStatusCode.UnsupportedMediaType, "Невозможно сохранить данные при пустом значении открытой оси");
            }

            var report = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(reportId);
            var storedPath = reportStorage.GetFileNameWithStoredData<XBRLCoreDomain.Report.Report>(new string[] { reportId });
            // The stored file path is attached to the report before any processing.
            report.SetSourceFilePath(storedPath);
            var table = await structureTableService.StructureTableAsync(report.EntryPoint, updatedReport.RoleName, report.ContextPeriod, report.Parameters);
            // Update mutates report in place; nothing is persisted until SaveObjectAsync.
            updateMatcherService.Update(updatedReport, table, report);

            if (table.Constraint.HasCalculated)
            {
                // Для таблиц с вычисляемыми значениями пересчитываем значения в отчете.
                report = await calculateIndicatorsService.EvaluateAG_ControlsAsync(report, new CalculateIndicatorsEvaluator(), updatedReport.RoleName);
            }

            // Факты с пустыми значениями удаляются из отчета.
            CleanupEmptyFacts(report);

            await reportStorage.SaveObjectAsync(report, report.Id);
        }

        /// <summary>
        /// Removes facts whose inner value is a zero-length string; null values are deleted by the
        /// matcher instead. ToList snapshots the keys so that removing entries does not disturb the
        /// enumeration.
        /// </summary>
        private static void CleanupEmptyFacts(XBRLCoreDomain.Report.Report report)
        {
            foreach (var item in report.Data
                .Where(x => x.Value != null && x.Value.Value != null && x.Value.Value.Length == 0)
                .Select(x => x.Key)
                .ToList())
            {
                report.Data.Remove(item);
            }
        }
    }
}
