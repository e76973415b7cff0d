/*
 * Records how long each named step of a request takes. Next closes the current step and opens
 * another, AddInfo appends text to the open step's label, and Print closes the last step and lists
 * every step plus the total, in seconds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace XBRLCoreService.StateMachine
{
    public class State : IState
    {
        private Stopwatch stopwatch = new Stopwatch();
        private readonly List<(string, double)> periods = new List<(string, double)>();
        private readonly string restName;
        private string actionName = string.Empty;

        public State(string restName)
        {
            stopwatch.Start();

            this.restName = restName;
        }

        public void Next(string actionName)
        {
            // While no step is open, the stopwatch is replaced, so time between construction and
            // the first Next is not counted. Example: Next("A"), 2 s, Next("B"), 3 s, then Print
            // gives "A - 2", "B - 3" and a total of 5.
            if (this.actionName == string.Empty)
            {
                stopwatch = Stopwatch.StartNew();
            }
            else
            {
                stopwatch.Stop();
                periods.Add((this.actionName, stopwatch.Elapsed.TotalSeconds));
                stopwatch.Restart();
            }

            this.actionName = actionName;
        }

        public void AddInfo(string information)
        {
            actionName += System.Environment.NewLine + information;
        }

        public string Print()
        {
            stopwatch.Stop();
            periods.Add((actionName, stopwatch.Elapsed.TotalSeconds));
            periods.Add(("Общее время выполнения " + restName, periods.Sum(p => p.Item2)));

            return string.Join(System.Environment.NewLine, periods.Select(p => $"{p.Item1} - {p.Item2}"));
        }
    }
}
