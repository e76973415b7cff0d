/*
 * Loads a base report from report storage, merges facts from other reports into it, and saves it
 * back under its own Id. Each public entry point builds import options and then goes through
 * ImportReportsContentAsync. That method can load the base report's structure tables, hands each
 * imported report to the content service, and collects messages. Uploaded XBRL streams are first
 * parsed and transformed into an empty report. Consolidation and summation also evaluate
 * indicators after the import; summation then prunes facts to those whose typed members map to
 * Constants.Summary and imports the first source report again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Calculate;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;
using XBRLInstance;
using XBRLInstance.Factory;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.Calculate.DimensionValue;
using XBRLCoreService.Mappers;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Report
{
	/// <summary>
	/// Imports content from stored or uploaded reports into a base report and saves it; the
	/// structure tables loaded for the belonging check are held in a field and reloaded for the
	/// base report of each call.
	/// </summary>
	public class ImportService : IImportService
	{
		private readonly ITransformService transformService;
		private readonly IStorage reportStorage;
		private readonly IStructureTableService structureTableService;
		/// <summary>
		/// Created per service instance rather than resolved from the service provider; it parses
		/// uploaded streams in ImportAsync.
		/// </summary>
		private readonly InstanceProvider instanceFactory = new InstanceProvider();
		private readonly IImportContentService importContentService;
		private readonly ICalculateIndicatorsService calculateIndicatorsService;
		private readonly IUnidataTemplatePreparator unidataTemplatePreparator;
		private List<TreeBasedTable> tables = new List<TreeBasedTable>();
		private readonly string name = "ImportService";

		/// <summary>
		/// Every dependency is resolved once here and kept for the lifetime of the service.
		/// </summary>
		public ImportService(IServiceProvider serviceProvider)
		{
			importContentService = serviceProvider.GetService<IImportContentService, ImportContentService>();
			reportStorage = serviceProvider.GetService<IStorage, ReportFileStorage>();
			transformService = serviceProvider.GetService<ITransformService>();
			structureTableService = serviceProvider.GetService<IStructureTableService>();
			calculateIndicatorsService = serviceProvider.GetService<ICalculateIndicatorsService>();
			unidataTemplatePreparator = serviceProvider.GetService<IUnidataTemplatePreparator>();
		}

		/// <summary>
		/// Консолидация.
		/// </summary>
		/// <param name="consolidatedDTO">Набор данных для консолидации.</param>
		/// <returns>Массив ошибок.</returns>
		public async Task<IEnumerable<string>> ConsoidatedAsync(ConsolidatedDTO consolidatedDTO, IState state)
		{
			state.Next($"Поиск исходного отчета {consolidatedDTO.ReportId}");
			var baseReport = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(consolidatedDTO.ReportId);
			state.Next($"Поиск импортируемых отчетов");
			// Task.WhenAll loads the reports concurrently, but the result array keeps the order of
			// ImportedReportsIds, so reports are imported in that order.
			var importedReports = await Task.WhenAll(consolidatedDTO.ImportedReportsIds.Select(id => reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(id)));
			var importErrors = await ImportReportsContentAsync(baseReport, importedReports, new ImportDto(consolidatedDTO), state);

			state.Next("Расчет показателей");
			// Evaluation runs after every imported report has been merged, and the report it
			// returns replaces the local one, so that result is what gets saved.
			baseReport = await calculateIndicatorsService.EvaluateAG_ControlsAsync(baseReport, new ConsolidatedEvaluator());

			await reportStorage.SaveObjectAsync(baseReport, baseReport.Id);

			return importErrors;
		}

		/// <summary>
		/// Импорт отчета.
		/// </summary>
		/// <param name="importDTO">Данные для импорта.</param>
		/// <returns>Массив ошибок.</returns>
		public async Task<IEnumerable<string>> ImportReportAsync(ImportFileDto importDTO, IState state)
		{
			// Maps the upload DTO to the shared options type and reuses the stream import path.
			ImportDto importDto = ImportDtoMapper.MapToImportDto(importDTO);
			return await ImportAsync(importDto, state);
		}

		/// <summary>
		/// Импорт отчета.
		/// </summary>
		/// <param name="importedReport">Импортируемый отчет.</param>
		/// <param name="reportId">Id импортируемого отчета.</param>
		/// <param name="rewrite">Перезаписать существующие значения.</param>
		/// <returns>Массив ошибок.</returns>
		public async Task<IEnumerable<string>> ImportStreamAsync(Stream importedReport, string reportId, bool rewrite, IState state)
		{
			// Only these three options are set; the rest of the options keep the defaults of
			// ImportDto.
			ImportDto importDto = new ImportDto
			{
				ImportedReport = importedReport,
				ReportId = reportId,
				Rewrite = rewrite
			};
			return await ImportAsync(importDto, state);
		}

		private async Task<IEnumerable<string>> ImportAsync(ImportDto importDto, IState state)
		{
			state.Next($"Поиск исходного отчета {importDto.ReportId}");
			var baseReport = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(importDto.ReportId);
			state.Next($"Сериализация импортируемого отчета");
			var instance = instanceFactory.LoadFromStream(importDto.ImportedReport);
			state.Next($"Преобразование импортируемого отчета в Unidata");
			var unidataImportedReport = new XBRLCoreDomain.Report.Report();
			// Transformation messages come first in the returned list, followed by the messages
			// from the content import.
			var importErrors = (await transformService.TransformInstanceToReportAsyncTemporary(instance, unidataImportedReport, false)).ToList();
			// The single transformed report is wrapped in a list so that it uses the same
			// multi-report path as consolidation.
			importErrors.AddRange(await ImportReportsContentAsync(baseReport, new List<XBRLCoreDomain.Report.Report> { unidataImportedReport }, importDto, state));
			// The base report is saved whatever messages were collected.
			await reportStorage.SaveObjectAsync(baseReport, baseReport.Id);
			return importErrors;
		}

		public async Task<IEnumerable<string>> ImportReportsAsync(string reportId, string[] importedReportIds, IState state)
		{
			state.Next($"Поиск исходного отчета {reportId}");
			var baseReport = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(reportId);
			state.Next($"Поиск импортируемых отчетов");
			var importedReports = await Task.WhenAll(importedReportIds.Select(x => reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(x)));
			// Merging stored reports skips the belonging check, overwrites existing values and
			// replaces periods, so the structure tables are not loaded here.
			var importDto = new ImportDto { CheckBelonging = false, Rewrite = true, ReplacePeriods = true };
			var importErrors = await ImportReportsContentAsync(baseReport, importedReports, importDto, state);
			await reportStorage.SaveObjectAsync(baseReport, baseReport.Id);
			return importErrors;
		}

		/// <summary>
		/// Импорт данных из отчетов.
		/// </summary>
		/// <param name="baseReport">Базовый отчет.</param>
		/// <param name="importedReports">Коллекция отчетов, из которых производится импорт.</param>
		/// <param name="importDto">Параметры импорта отчетов.</param>
		/// <param name="state">Состояние.</param>
		/// <returns>Коллекция ошибок.</returns>
		private async Task<List<string>> ImportReportsContentAsync(XBRLCoreDomain.Report.Report baseReport, IEnumerable<XBRLCoreDomain.Report.Report> importedReports, ImportDto importDto, IState state)
		{
			List<string> importErrors = new List<string>();

			// Tables are loaded only when belonging is checked, and always for the current base
			// report; otherwise no tables are passed on.
			tables = new List<TreeBasedTable>();
			if (importDto.CheckBelonging)
			{
				state.Next("Загрузка структур всех разделов для исходного отчета");
				tables = (await structureTableService.StructureTablesAsync(baseReport.EntryPoint, baseReport.ContextPeriod, baseReport.Parameters)).ToList();
				foreach (var table in tables)
				{
					unidataTemplatePreparator.UpdateHasKey(table);
				}
			}

			foreach (var importedReport in importedReports)
			{
				// A different entry point only adds a message; the content of that report is still
				// imported below.
				if (baseReport.EntryPoint != importedReport.EntryPoint)
				{
					importErrors.Add($"Попытка импортировать отчет по другой точке входа. Точка входа базового отчета: {baseReport.EntryPoint}. " +
						$"Точка входа импортируемого отчета: {importedReport.EntryPoint}.");
				}

				state.Next($"Импорт контента для отчета {importedReport.Id}");
				// When belonging is not checked, tables is the empty list created above.
				var importedCount = importContentService.ImportReportContent(baseReport, importedReport, importDto, tables);
				// Counts are compared only when belonging is checked. For example, 100 imported
				// out of 120 facts in Data adds "only 100 of 120".
				if (importDto.CheckBelonging && importedCount != importedReport.Data.Count)
					importErrors.Add($"Импортировано только {importedCount} из {importedReport.Data.Count} фактов для отчета с Id={importedReport.Id}");
			}

			return importErrors;
		}

		/// <summary>
		/// Loads the report, applies the units through the content service, and saves it without
		/// progress steps or messages.
		/// </summary>
		public async Task ImportUnitsAsync(string reportId, bool rewrite, Dictionary<string, string> units)
		{
			var report = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(reportId);
			importContentService.ImportUnits(report, units, rewrite);
			await reportStorage.SaveObjectAsync(report, report.Id);
		}

		/// <summary>
		/// Суммирование.
		/// </summary>
		/// <param name="consolidatedDTO">Набор данных для суммирования.</param>
		/// <returns>Массив ошибок.</returns>
		public async Task<IEnumerable<string>> SummaryAsync(ConsolidatedDTO consolidatedDTO, IState state)
		{
			state.Next($"Поиск исходного отчета {consolidatedDTO.ReportId}");
			var report = await reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(consolidatedDTO.ReportId);
			state.Next($"Поиск импортируемых отчетов");
			var importedReports = await Task.WhenAll(consolidatedDTO.ImportedReportsIds.Select(x => reportStorage.FindObjectAsync<XBRLCoreDomain.Report.Report>(x)));
			var importDto = new ImportDto(consolidatedDTO);
			var importErrors = await ImportReportsContentAsync(report, importedReports, importDto, state);

			state.Next("Расчет показателей");
			// Pruning happens after this evaluation, so the evaluator still sees every imported
			// fact.
			report = await calculateIndicatorsService.EvaluateAG_ControlsAsync(report, new SummaryEvaluator());

			state.Next("Удаление всех данных, не содержащих значение typedMember \"Свод\"");
			ClearUnnecessaryDataAndOpenDimension(report);

			// This replaces the list on the caller's DTO with at most its first Id, and the caller
			// sees the shortened list.
			consolidatedDTO.ImportedReportsIds = consolidatedDTO.ImportedReportsIds.Take(1).ToList();
			// Imports the first source report again into the pruned report; messages from this
			// pass are dropped, and only the first pass's messages are returned.
			await ImportReportsContentAsync(report, importedReports.Take(1), importDto, state);

			await reportStorage.SaveObjectAsync(report, report.Id);

			return importErrors;
		}

		/// <summary>
		/// Keeps only facts whose typed members all map to Constants.Summary in OpenDimensions. It
		/// then drops every open-dimension value that no kept fact uses, and every open dimension
		/// left with no values.
		/// </summary>
		private void ClearUnnecessaryDataAndOpenDimension(XBRLCoreDomain.Report.Report report)
		{
			var remainingOpenValues = new HashSet<(string, string)>();
			// A list copy lets facts be removed by index while iterating.
			var data = report.Data.ToList();
			for (int i = 0; i < data.Count; i++)
			{
				var typedMembers = data[i].Key.TypedMembers;
				// TryGetValue checks both lookups before the value comparison, and the indexer
				// clause below runs only after that succeeds because of short-circuit evaluation.
				// A fact with no typed members passes All on an empty sequence and is kept. For
				// example, typed member (D1, "x") survives only if OpenDimensions["D1"]["x"]
				// equals Constants.Summary.
				if (typedMembers.All(x => report.OpenDimensions.TryGetValue(x.Dimension.ToString(), out var d) && d.TryGetValue(x.Value, out var v) && v == Constants.Summary)
					&& typedMembers.All(x => report.OpenDimensions[x.Dimension.ToString()][x.Value] == Constants.Summary))
				{
					foreach (var typedMember in typedMembers)
					{
						// Records the dimension and value pairs of kept facts so that the cleanup
						// below preserves those open-dimension entries.
						remainingOpenValues.Add((typedMember.Dimension.ToString(), typedMember.Value));
					}
					foreach (var explicitMember in data[i].Key.ExplicitMembers)
					{
						// Explicit members are recorded by the member name, so they protect an
						// open-dimension entry only when their dimension and name match its key.
						remainingOpenValues.Add((explicitMember.Dimension.ToString(), explicitMember.Value.Name));
					}
				}
				else
				{
					// Decrementing i makes the loop revisit the same index. Removing at i=2 sets i
					// to 1, and the increment returns to 2, which now holds the next fact.
					data.RemoveAt(i--);
				}
			}
			// Rebuilds the dictionary from the remaining pairs; the keys were already unique in
			// the original Data.
			report.Data = new Dictionary<UniData, CellValue>(data);
			foreach (var openDimension in report.OpenDimensions)
			{
				// ToList snapshots the keys first, because removing entries from a dictionary
				// while enumerating its keys would throw.
				foreach (var key in openDimension.Value.Keys.Where(key => !remainingOpenValues.Contains((openDimension.Key, key))).ToList())
				{
					openDimension.Value.Remove(key);
				}
			}
			// Dimensions are emptied above and removed here, again from a snapshot, because the
			// dictionary cannot change while it is enumerated.
			foreach (var item in report.OpenDimensions.Where(x => x.Value.Count == 0).Select(x => x.Key).ToList())
			{
				report.OpenDimensions.Remove(item);
			}
		}
	}
}
