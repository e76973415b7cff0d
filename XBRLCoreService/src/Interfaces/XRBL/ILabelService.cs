using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;

namespace XBRLCoreService.Interfaces.XRBL
{
    /// <summary>
    /// Implemented by LabelService, which rewrites the labels of expression-driven headers in place
    /// and returns at once when there are none.
    /// </summary>
    public interface ILabelService
    {
        /// <summary>Вычисляет метки заголовков, заданные выражениями</summary>
        Task SetLabelsAsync(EvaluationalInformation evaluationalInformation, TreeBasedTable table);
    }
}
