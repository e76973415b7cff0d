/*
 * Exercises the static Monitoring scheduler directly, without the host. Tasks are queued with
 * AddTaskAsync, and their results, order and failures are checked, along with the completion
 * records that GetMonitoringInfo reports. Each test uses its own entry point hosts, so records can
 * be told apart by host.
 */
using System.Collections.Concurrent;
using XBRLCoreService.Scheduler;
using Xunit;

namespace XBRLCore.Tests;

public class MonitoringCoreTests
{
    private static LoadingRequest<string> Request(string entryPoint, Func<Task<string>> work) =>
        new("1.0", entryPoint, work, () => Task.FromResult<string>(null), false);

    [Fact]
    public async Task TasksQueuedTogetherRunOneAfterAnotherInOrder()
    {
        var log = new ConcurrentQueue<string>();
        // Continuations run asynchronously, so SetResult returns before the first task resumes
        // instead of running the rest of that task on the test thread.
        var release = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Func<Task<string>> Work(string name) => async () =>
        {
            log.Enqueue(name + " start");
            if (name == "first")
                await release.Task;
            log.Enqueue(name + " end");
            return name;
        };

        var first = Monitoring<string>.AddTaskAsync(Request("http://order.test/ep.xsd", Work("first")));
        var second = Monitoring<string>.AddTaskAsync(Request("http://order.test/ep.xsd", Work("second")));

        // After 300 ms the first task is blocked on release, and the second task, queued for the
        // same entry point, has not started.
        await Task.Delay(300);
        Assert.Equal(new[] { "first start" }, log);

        release.SetResult();
        Assert.Equal(new[] { "first", "second" }, await Task.WhenAll(first, second));
        Assert.Equal(new[] { "first start", "first end", "second start", "second end" }, log);
    }

    [Fact]
    public async Task FailedTaskIsReportedAndTheQueueGoesOn()
    {
        // The delegate throws before it returns a task, and the failure must still reach the
        // awaiting caller as the original exception type.
        var failing = Monitoring<string>.AddTaskAsync(Request("http://fail.test/ep.xsd", () => throw new InvalidOperationException("boom")));
        var next = Monitoring<string>.AddTaskAsync(Request("http://next.test/ep.xsd", () => Task.FromResult("done")));

        await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
        Assert.Equal("done", await next);

        // The completions are recorded by continuations that may run after the awaits resume: wait for both (bounded).
        bool Recorded(string host) => Monitoring<object>.GetMonitoringInfo().CompletedTasks.Any(x => x.EntryPoint.Contains(host));
        // At most 50 rounds of 100 ms each, about five seconds in all.
        for (var i = 0; i < 50 && !(Recorded("fail.test") && Recorded("next.test")); i++)
            await Task.Delay(100);

        var completed = Monitoring<object>.GetMonitoringInfo().CompletedTasks;
        Assert.False(completed.First(x => x.EntryPoint.Contains("fail.test")).Success);
        Assert.True(completed.First(x => x.EntryPoint.Contains("next.test")).Success);
    }
}
