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
        /// <summary>
        /// Tests run side by side on pool threads and block while they wait, so the pool starts
        /// with room for them; else socket and timer callbacks queue behind them for seconds.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void MakeRoom()
        {
            ThreadPool.SetMinThreads(64, 64);
        }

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
