/*
 * Keeps a pool of timing trackers. Take reuses a free instance or creates one, registers it under
 * a request id so GetInstanceById can find it, and resets its timer. Release stops the timer,
 * clears State and returns the tracker to the pool.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using XBRLCoreService.StateMachine;

namespace XBRLCoreService.Utilities
{
    public class PerformanceTracker
    {
        private static readonly ConcurrentBag<PerformanceTracker> freeInstances = new ConcurrentBag<PerformanceTracker>();
        private static readonly ConcurrentDictionary<Guid, PerformanceTracker> usedInstances = new ConcurrentDictionary<Guid, PerformanceTracker>();
        private static readonly object syncroot = new object();


        public IState State { get; private set; }
        public Stopwatch Timer { get; private set; }
        public bool IsTimerRunning { get; private set; }
        public Guid Id { get; private set; }

        public PerformanceTracker()
        {
            Timer = new Stopwatch();
            IsTimerRunning = false;
        }

        /// <summary>
        /// Выделение объекта из пула и Lock. Если свободных объектов нет, то создаем новый.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static PerformanceTracker Take(Guid id, State state = null)
        {
            PerformanceTracker tracker = null;
            // The lock makes taking from the pool and registering the id one step relative to
            // Release. If the id is already registered, TryAdd keeps the earlier tracker, and
            // GetInstanceById returns that one rather than this tracker.
            lock (syncroot)
            {
                if (!freeInstances.TryTake(out tracker))
                {
                    tracker = new PerformanceTracker();
                }
                usedInstances.TryAdd(id, tracker);
            }

            tracker.Prepare(id, state);

            return tracker;
        }

        /// <summary>
        /// Перемещение объекта в пул. 
        /// </summary>
        /// <param name="tracker"></param>
        public static void Release(PerformanceTracker tracker)
        {
            tracker.StopTimer();
            tracker.State = null;
            lock (syncroot)
            {
                usedInstances.Remove(tracker.Id, out var _);
                freeInstances.Add(tracker);
            }
        }

        public static PerformanceTracker GetInstanceById(Guid id)
        {
            if (!usedInstances.TryGetValue(id, out var tracker))
                return null;
            return tracker;
        }

        public void StartTimer()
        {
            // Calling StartTimer while the timer is running does not restart the count. StopTimer
            // likewise does nothing when the timer is stopped, so ElapsedTime keeps its last value
            // until the next start.
            if (!IsTimerRunning)
            {
                Timer.Restart();
                IsTimerRunning = true;
            }
        }

        public void StopTimer()
        {
            if (IsTimerRunning)
            {
                Timer.Stop();
                IsTimerRunning = false;
            }
        }

        private void ResetTimer()
        {
            Timer.Reset();
            IsTimerRunning = false;
        }

        public TimeSpan ElapsedTime => Timer.Elapsed;

        private void Prepare(Guid id, State state)
        {
            Id = id;
            // A null state keeps the current State. After Release that value is null, so a reused
            // tracker starts without state unless one is passed.
            State = state ?? State;
            ResetTimer();
        }
    }
}
