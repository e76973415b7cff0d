/*
 * Declares a setup call and a disk-space check that returns a bool.
 */
namespace XBRLCoreService.Interfaces.Report
{
    public interface IReportCleanupService
    {
        void Initialize();
        bool ShouldRunCleanupBasedOnDiskSpace();
    }
}
