using Newtonsoft.Json;
using XBRLCoreDomain.Report;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Report
{
    public partial class TransformService
    {
        /// <summary>
        /// Writes "OpenDimensions" as dimension → {open value ID → value}, the shape the report
        /// reads back, and keeps the same map on the report in memory.
        /// </summary>
        private async Task SerializeOpenDimensions(JsonTextWriter writer, XBRLCoreDomain.Report.Report report, HashSet<OpenValue> openValues, JsonSerializer serializer)
        {
            foreach (var openValue in openValues)
            {
                report.OpenDimensions.Put(openValue);
            }

            await writer.WritePropertyNameAsync("OpenDimensions");
            serializer.Serialize(writer, report.OpenDimensions);
        }
    }
}
