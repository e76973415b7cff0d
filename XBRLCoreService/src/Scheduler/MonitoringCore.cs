using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XBRLCoreDomain.Monitoring;

namespace XBRLCoreService.Scheduler
{
    /// <summary>
    /// Starts the cold tasks handed over by Monitoring one at a time, in the order they were
    /// queued, because each of them may replace the shared TaxonomyReader.Taxonomy.
    /// </summary>
    public static class MonitoringCore
    {
        private const int CompletedTasksLimit = 100;

        private static readonly object sync = new();
        private static readonly Queue<(Task task, TaskInfo info, Stopwatch stopwatch)> queue = new();
        private static readonly List<TaskInfo> activeTasks = new();
        private static readonly LinkedList<CompletedTaskInfo> completedTasks = new();
        private static readonly SystemMetrics systemMetrics = new();
        private static TaxonomyInfo? currentTaxonomy;
        private static bool workerRunning;

        public static void AddTask(Task task, TaskInfo taskInfo)
        {
            var stopwatch = new Stopwatch();
            // Registered before the caller can await the task; the completion is recorded by this
            // continuation, which may still run after the caller's code has resumed.
            task.ContinueWith(t => Complete(taskInfo, stopwatch, t), TaskContinuationOptions.ExecuteSynchronously);
            lock (sync)
            {
                queue.Enqueue((task, taskInfo, stopwatch));
                if (workerRunning)
                    return;
                workerRunning = true;
            }

            new Thread(RunQueue) { IsBackground = true, Name = nameof(MonitoringCore) }.Start();
        }

        private static void RunQueue()
        {
            while (true)
            {
                (Task task, TaskInfo info, Stopwatch stopwatch) item;
                lock (sync)
                {
                    if (!queue.TryDequeue(out item))
                    {
                        workerRunning = false;
                        return;
                    }
                    activeTasks.Add(item.info);
                }

                item.stopwatch.Start();
                // The task runs on the pool and the wait handle is set before its continuations
                // run, so the caller's code after the await never holds up the queue.
                item.task.Start();
                ((IAsyncResult)item.task).AsyncWaitHandle.WaitOne();
            }
        }

        private static void Complete(TaskInfo info, Stopwatch stopwatch, Task task)
        {
            var completed = new CompletedTaskInfo(info.TaskId, info.EntryPoint, info.TaxonomyVersion,
                task.GetType().GenericTypeArguments.FirstOrDefault()?.Name, info.EnqueuedTime,
                DateTime.UtcNow, stopwatch.Elapsed, task.Status == TaskStatus.RanToCompletion);
            lock (sync)
            {
                activeTasks.Remove(info);
                completedTasks.AddFirst(completed);
                if (completedTasks.Count > CompletedTasksLimit)
                    completedTasks.RemoveLast();
            }
        }

        public static void UpdateTaxonomyInfo(TaxonomyInfo? taxonomyInfo)
        {
            lock (sync)
                currentTaxonomy = taxonomyInfo;
        }

        public static MonitoringInfo GetMonitoringInfo()
        {
            lock (sync)
            {
                var metrics = systemMetrics.GetMetrics();
                return new MonitoringInfo(queue.Count, activeTasks.ToArray(), completedTasks.ToArray(), currentTaxonomy,
                    DateTime.UtcNow, metrics.CpuUsagePercent, metrics.MemoryUsageBytes, metrics.GCMemoryBytes,
                    metrics.Gen0, metrics.Gen1, metrics.Gen2);
            }
        }
    }
}
