/*
 * Assigns a period to each cell template of a tree-based table by visiting every combination of
 * last-level row, column and z-axis header. For each cell whose key has a template, it looks for a
 * period expression on the cell's headers that matches the template's period type and tag,
 * evaluates it through the parameter service, and falls back to the context period when none
 * matches. Evaluated expression values are cached per instance by expression text, so an
 * expression is sent to the parameter service once.
 */
using System.Collections.Concurrent;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Template;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;
using XBRLCoreException.Exceptions;
using CellItem = XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreService.Implementations.XRBL
{
    /// <summary>
    /// Реализация сервиса для работы с периодами
    /// </summary>
    public class PeriodService(IParameterService parameterService) : IPeriodService
    {

        /// <summary>
        /// Entries are only ever added, so later calls with the same expression text reuse the
        /// first value stored, even if the report parameters differ.
        /// </summary>
        readonly ConcurrentDictionary<string,string> xPathperiodValues=new();

        public async Task SetPeriodAsync(EvaluationalInformation evaluationalInfo, TreeBasedTable table, ContextPeriod contextPeriod)
        {
            // When the table has no z-axis leaves, one blank header stands in so that rows ×
            // columns are still visited once.
            foreach (var zAxis in TreeCellsIterator.GetLastLevelCells(table.ZAxies).DefaultIfEmpty(new HeaderItem()))
            {
                foreach (var row in TreeCellsIterator.GetLastLevelCells(table.Rows))
                {
                    foreach (var column in TreeCellsIterator.GetLastLevelCells(table.Columns))
                    {
                        var headerItems = new HeaderItem[] { row, column, zAxis };
                        // The key joins row, column and z ids with '$' in that order, e.g. r1, c2,
                        // z3 give "r1$c2$z3"; combinations without a template are skipped.
                        var interval = string.Join('$', headerItems.Select(x => x.Id));
                        if (table.UniDataTemplates.Values.TryGetValue(interval, out var uniDataTemplate))
                        {

                            uniDataTemplate.Period = await GetPeriodFromCellAsync(evaluationalInfo, headerItems, contextPeriod, uniDataTemplate);
                            // A missing period is accepted only when one of the three headers is
                            // itself a period-input cell; otherwise the cell cannot get a period
                            // and an HTTP 415 report error is raised.
                            if (uniDataTemplate.Period == null)
                            {
                                if (!headerItems.Any(x => x.Constraint?.InputType == CellItem.CellType.Period))
                                {
                                    throw new ReportException(System.Net.HttpStatusCode.UnsupportedMediaType, $"Не задан ни один период для строки \"{row.Label}\" и столбца \"{column.Label}\" раздела {table.Role.Label}");
                                }
                            }
                        }


                    }
                }
            }
        }

        // Метод для получения объекта Period из ячейки
        private async Task<PeriodInstance> GetPeriodFromCellAsync(EvaluationalInformation evaluationalInfo, IEnumerable<HeaderItem> headerItems, ContextPeriod contextPeriod, UniDataTemplate uniDataTemplate)
        {
            // Without a template there is nothing to match, so the cell gets no period.
            if (uniDataTemplate == null)
            {
                return null;
            }

            // Поиск подходящего PeriodExpressions по типу и тегу в одной операции
            var matchingPeriodExpression = headerItems
                .SelectMany(headerItem => headerItem.PeriodExpressions)
                .FirstOrDefault(periodExpression =>
                    periodExpression.XbrlPeriodType == uniDataTemplate.XbrlPeriodType &&
                    periodExpression.Tag == uniDataTemplate.Tag);

            // Если подходящий элемент найден, создаем и возвращаем новый PeriodInstance
            if (matchingPeriodExpression != null)
            {
                // An instant id takes priority; otherwise the start and end ids are evaluated in
                // that order. This overwrites Expressions on the caller's object, which is shared
                // by every cell in the loop.
                evaluationalInfo.Expressions = !string.IsNullOrEmpty(matchingPeriodExpression.InstantId) ? [matchingPeriodExpression.InstantId] : [matchingPeriodExpression.DurationStarId, matchingPeriodExpression.DurationEndId];
                var result = await EvaluateExpressionsAsync(evaluationalInfo);
                // Results come back in request order, so result[0] is the start and result[1] the
                // end for a duration.
                return string.IsNullOrEmpty(matchingPeriodExpression.InstantId) ? new PeriodInstance(result[0], result[1]) : new PeriodInstance(result[0]);
            }

            // Если контекстный период не null, создаем и возвращаем новый PeriodInstance с типом периода
            return contextPeriod != null ? new PeriodInstance(contextPeriod, uniDataTemplate.XbrlPeriodType) : null;
        }
        /// <summary>
        /// Evaluates each expression separately, reusing cached values, and returns the values in
        /// input order; throws if the parameter service returns nothing for an uncached expression.
        /// </summary>
        private async Task<string[]> EvaluateExpressionsAsync(EvaluationalInformation evaluationalInformation)
        {
            var results = new List<string>();

            foreach (var expression in evaluationalInformation.Expressions)
            {
                if(xPathperiodValues.TryGetValue(expression, out var cachedValue))
                {
                    results.Add(cachedValue);
                    continue;
                }
                // Sends a copy holding only this expression, so the caller's list stays intact
                // while the loop runs.
                var evaluationalInfo = evaluationalInformation with { Expressions = [expression] };
                var dict = await parameterService.EvaluateExpressionsAsync(evaluationalInfo);
                if (!dict.Any())
                {
                    throw new InvalidOperationException($"Результат для выражения '{expression}' пуст.");
                }

                // Извлекаем первое значение словаря
                var value = dict.First().Value;
                // If another call cached this expression first, TryAdd keeps that value, but this
                // call still returns its own.
                xPathperiodValues.TryAdd(expression, value);
                results.Add(value);
            }

            return results.ToArray();
        }


    }
}
