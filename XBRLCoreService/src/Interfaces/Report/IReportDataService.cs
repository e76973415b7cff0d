namespace XBRLCoreService.Interfaces.Report
{
    public interface IReportDataService
    {
        /// <summary>Пишет XBRL-XML отчета из его JSON-файла в поток</summary>
        Task WriteXbrlFromJsonAsync(string reportId, Stream output);
    }
}
