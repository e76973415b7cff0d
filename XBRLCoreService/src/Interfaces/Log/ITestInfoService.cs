/*
 * Returns a stream of test information for a report id.
 */
namespace XBRLCoreService.Interfaces.Log
{
    public interface ITestInfoService
    {
        Task<Stream> GetTestInfoAsync(string reportId);
    }
}
