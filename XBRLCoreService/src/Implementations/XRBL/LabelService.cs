using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;

namespace XBRLCoreService.Implementations.XRBL
{
    /// <summary>
    /// Сервис вычисляемых меток заголовков таблицы
    /// </summary>
    public class LabelService(IParameterService parameterService) : ILabelService
    {
        /// <summary>
        /// Headers driven by expressions carry the expression ids in their label (e.g.
        /// "startId - endId"); each id is replaced by its value for the report parameters.
        /// </summary>
        public async Task SetLabelsAsync(EvaluationalInformation evaluationalInfo, TreeBasedTable table)
        {
            var headerItems = TreeCellsIterator.GetAllHeaderItems(table.Rows.Concat(table.Columns).Concat(table.ZAxies))
                .Where(x => x.ExpressionIds.Count > 0)
                .ToList();
            if (headerItems.Count == 0)
            {
                return;
            }

            var expressions = headerItems.SelectMany(x => x.ExpressionIds).Distinct().ToList();
            var values = (await parameterService.EvaluateExpressionsAsync(evaluationalInfo with { Expressions = expressions }))
                .ToDictionary(x => x.Key, x => x.Value);

            foreach (var headerItem in headerItems)
            {
                var label = string.IsNullOrEmpty(headerItem.Label) ? string.Join(" - ", headerItem.ExpressionIds) : headerItem.Label;
                foreach (var expressionId in headerItem.ExpressionIds)
                {
                    label = label.Replace(expressionId, values[expressionId]);
                }

                headerItem.Label = label;
            }
        }
    }
}
