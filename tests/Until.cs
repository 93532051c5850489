using System;
using System.Diagnostics;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Waits, with a bound, for a condition that events make true.
    /// </summary>
    public static class Until
    {
        public static bool True(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
