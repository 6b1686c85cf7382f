using System.Diagnostics;
using MessageLoggerNS;

namespace EnvironmentVariables
{
    /// <summary>
    /// Measures the steps of a job: each Time call logs the milliseconds since the previous call
    /// (or since the watch was made) under the given label.
    /// </summary>
    public class TELVOTROStopWatch
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public void Time(string label)
        {
            long elapsed = watch.ElapsedMilliseconds;
            watch.Restart();
            MessageLogger.getInstance().logLine(label + ": " + elapsed + " ms");
        }
    }
}
