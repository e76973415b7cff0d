using XBRLCoreDomain;
using XBRLCoreDomain.EntryPoint;

namespace XBRLCoreService.Interfaces.XRBL
{
    /// <summary>
    /// Точки входа загруженных таксономий
    /// </summary>
    public interface IEntryPointService
    {
        Task<IEnumerable<EntryPointDTO>> GetEntryPointsAsync(string taxonomyVersion);
        /// <summary>Дерево точек входа: вид НФО, вид отчета, точки входа</summary>
        Task<IEnumerable<NFOType>> GetEntryPointsTreeAsync(string taxonomyId);
        /// <summary>Описание первой из таксономий, содержащей точку входа; 404, если такой нет</summary>
        Task<TaxonomyDescription> TaxonomyDescriptionByEntryPoint(string entryPoint, IEnumerable<TaxonomyDescription> taxonomyDescriptions);
    }
}
