// Replacement of the runtime-stats package Program.cs uses (not served): the members it calls, handing the
// collecting of the runtime's event counters to prometheus-net's own EventCounterAdapter.
using System.Diagnostics.Tracing;

namespace Prometheus.DotNetRuntime;

public enum CaptureLevel { Errors, Informational, Verbose }

public static class DotNetRuntimeStatsBuilder
{
    public static Builder Customize() => new();

    public sealed class Builder
    {
        private EventLevel _level = EventLevel.Error;

        private Builder With(CaptureLevel level)
        {
            var eventLevel = level switch
            {
                CaptureLevel.Verbose => EventLevel.Verbose,
                CaptureLevel.Informational => EventLevel.Informational,
                _ => EventLevel.Error
            };
            if (eventLevel > _level) _level = eventLevel;
            return this;
        }

        public Builder WithContentionStats(CaptureLevel level = CaptureLevel.Informational) => With(level);
        public Builder WithGcStats(CaptureLevel level = CaptureLevel.Informational) => With(level);
        public Builder WithThreadPoolStats(CaptureLevel level = CaptureLevel.Informational) => With(level);
        public Builder WithExceptionStats(CaptureLevel level = CaptureLevel.Errors) => With(level);
        public Builder WithJitStats(CaptureLevel level = CaptureLevel.Informational) => With(level);

        /// <summary>Listens to the runtime's event counters until the returned handle is disposed.</summary>
        public IDisposable StartCollecting() => EventCounterAdapter.StartListening(new EventCounterAdapterOptions
        {
            EventSourceFilterPredicate = name => name == "System.Runtime",
            EventSourceSettingsProvider = _ => new EventCounterAdapterEventSourceSettings { MinimumLevel = _level }
        });
    }
}
