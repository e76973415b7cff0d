/*
 * Wraps a LoadingRequest in a task, registers that task with MonitoringCore together with a
 * TaskInfo record, and returns the task to the caller. When the task runs, it first asks the
 * request's optional delegate for a result. Only when that result is null does it extract the
 * taxonomy archive if the entry point file is missing, load the taxonomy through TaxonomyReader,
 * publish the new taxonomy info, and then run the after-loading delegate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using XBRLCoreDomain.Monitoring;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Helpers;
using XBRLCoreService.Implementations.IO;
using XBRLTaxonomy.Taxonomy;

namespace XBRLCoreService.Scheduler
{
    public static class Monitoring<T>
        where T : class
    {
        public static Task<T> AddTaskAsync(LoadingRequest<T> loadingRequest)
        {
            var taskInfo = new TaskInfo(
                    Guid.NewGuid(),
                    loadingRequest.EntryPoint,
                    loadingRequest.TaxonomyVersion,
                    loadingRequest.NeedToLoadLabels.ToString(),
                    DateTime.UtcNow);

            // The task is created without being started, so it does not run until something calls
            // Start on it.
            var task = new Task<T>(() => ExecuteTask(loadingRequest));
            MonitoringCore.AddTask(task, taskInfo);

            return task;
        }

        private static T ExecuteTask(LoadingRequest<T> loadingRequest)
        {
            // TryGetResult is optional; when it is null the whole expression is null and the
            // loading path below runs. The async delegates are waited on synchronously because the
            // task body is synchronous.
            var result = loadingRequest.TryGetResult?.Invoke().GetAwaiter().GetResult();

            if (result == null)
            {
                if (TaxonomyReader.NeedToLoadTaxonomy(loadingRequest))
                {
                    ExtractTaxonomyIfNeed(loadingRequest);

                    TaxonomyReader.LoadTaxonomy(loadingRequest);

                    UpdateTaxonomyInfo();
                }

                result = loadingRequest.ActionAfterLoadingAsync.Invoke().GetAwaiter().GetResult();
            }

            return result;
        }

        private static void ExtractTaxonomyIfNeed(LoadingRequest<T> loadingRequest)
        {
            // Extraction happens only when the resolved entry point is missing on disk. After
            // extracting, the path is checked again, and a NotFound TaxonomyException is thrown if
            // the archive did not supply it.
            if (!File.Exists(loadingRequest.EntryPoint))
            {
                using var stream = IOProvider.IO.ReadAsync(IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "taxonomies", loadingRequest.TaxonomyVersion, loadingRequest.TaxonomyVersion + ".zip")).GetAwaiter().GetResult();
                using var taxonomyFile = new TaxonomyZipFile(stream);
                {
                    var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", loadingRequest.TaxonomyVersion);

                    taxonomyFile.ExtractTaxonomyIfNeed(directory);

                    if (!File.Exists(loadingRequest.EntryPoint))
                        throw new TaxonomyException(System.Net.HttpStatusCode.NotFound, "Не найдена точка входа по адресу " + loadingRequest.EntryPoint);
                }
            }
        }

        private static void UpdateTaxonomyInfo()
        {
            var taxonomyXbrl = TaxonomyReader.Taxonomy;

            // A null taxonomy publishes null info instead of failing.
            MonitoringCore.UpdateTaxonomyInfo(taxonomyXbrl == null
                ? null
                : new TaxonomyInfo(taxonomyXbrl.Version, taxonomyXbrl.PathToEntryPoint));
        }

        public static MonitoringInfo GetMonitoringInfo()
        {
            return MonitoringCore.GetMonitoringInfo();
        }
    }
}
