using Microsoft.AspNetCore.Http;
using XBRLCoreDomain;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.DTO;
using XBRLCoreService.DTO.CreateUploadReport;

namespace XBRLCoreService.Interfaces.Report
{
    /// <summary>
    /// Отчеты: создание, загрузка, выгрузка, список, удаление
    /// </summary>
    public interface IReportService
    {
        /// <summary>Создание отчета; возвращает его идентификатор</summary>
        Task<string> CreateAsync(CreateReportDTO createReportDTO);
        Task SetUnitsAsync(string reportId, Dictionary<CellDataType, CellDataTypeValue> cellDataTypeValue);
        Task<ReportMetadata> UploadFileAsync(Stream xbrl, UploadReportDTO uploadReportDTO);
        /// <summary>Загрузка XBRL из тела запроса; возвращает идентификатор отчета</summary>
        Task<string> UploadStreamAsync(HttpRequest request, string refPeriodEnd, string refPeriodStart, string predefinedId);
        Task<string> UploadAsync(string report, UploadReportDTO uploadReportDTO);
        /// <summary>XBRL-XML отчета (поток с позицией 0 и известной длиной)</summary>
        Task<Stream> ExportXbrlAsync(string reportId);
        /// <summary>XBRL-XML отчета (поток с позицией 0 и известной длиной)</summary>
        Task<Stream> GetXbrlXmlReportAsync(string reportId);
        /// <summary>Zip с XBRL-XML отчетов, подходящих под маску и дату</summary>
        Task<(Stream resultStream, ICollection<string> Warnings)> ExportAllAsync(ReportMask mask, DateTime date);
        Task<Stream> GetXsdTax(string reportId);
        Task<IEnumerable<ReportDescription>> ListAsync();
        Task<ReportDescription> InfoAsync(string reportId);
        Task<IEnumerable<Role>> GetRolesListAsync(string reportId, string[] roleName, bool linkedRoles);
        Task DeleteAsync(string reportId);
        /// <summary>Удаление группы отчетов; возвращает идентификаторы, которые не удалось удалить</summary>
        Task<IEnumerable<string>> DeleteBatchAsync(string[] ids);
        Task DeleteAllAsync(ReportMask mask, DateTime date);
        /// <summary>Очистка данных отчета</summary>
        Task ClearAsync(string reportId);
        Task<ExistingReportsDTO> GetExistingReportsAsync(string[] packageIds);
    }
}
