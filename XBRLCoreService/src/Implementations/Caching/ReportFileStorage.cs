using XBRLCoreDomain;
using XBRLCoreService.Implementations.IO;

namespace XBRLCoreService.Implementations.Caching
{
    /// <summary>
    /// File storage of reports: "reports/{id}" under the base directory holds the report body
    /// (Report, with its data) and its description (ReportDescription) apart.
    /// </summary>
    public class ReportFileStorage : FileStorage
    {
        private string storagePath;

        /// <inheritdoc/>
        public override string StoragePath => storagePath ??= IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "reports");

        /// <summary>
        /// A saved report also rewrites its description; the description never carries the report data.
        /// </summary>
        public override async Task SaveObjectAsync<T>(T obj, params string[] keys)
        {
            if (obj is not ReportDescription report)
            {
                await base.SaveObjectAsync(obj, keys);
                return;
            }

            string uasdComment = report.UasdComment;
            if (report is XBRLCoreDomain.Report.Report)
            {
                await base.SaveObjectAsync(obj, keys);
                uasdComment ??= (await GetObjectAsync<ReportDescription>(keys))?.UasdComment;
            }

            await base.SaveObjectAsync(DescriptionOf(report, uasdComment), keys);
        }

        /// <summary>
        /// The description fields of a report, as a plain ReportDescription.
        /// </summary>
        public static ReportDescription DescriptionOf(ReportDescription report, string uasdComment) => new()
        {
            Identifier = report.Identifier,
            Id = report.Id,
            EntryPoint = report.EntryPoint,
            TaxonomyVersion = report.TaxonomyVersion,
            UasdComment = uasdComment,
            ContextPeriod = report.ContextPeriod,
            Parameters = report.Parameters,
            CreationDate = report.CreationDate,
        };
    }
}
