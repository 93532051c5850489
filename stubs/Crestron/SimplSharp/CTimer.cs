// Stand-in for Crestron's SIMPL# SDK, which no registry serves: only the members this project calls.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// Runs its callback once, dueTime milliseconds after it is made, on a thread-pool thread.
    /// </summary>
    public class CTimer : IDisposable
    {
        private Timer timer;

        public CTimer(CTimerCallbackFunction callbackFunction, long dueTime)
        {
            this.timer = new Timer(state => callbackFunction(null), null, dueTime, Timeout.Infinite);
        }

        public void Stop()
        {
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            this.timer.Dispose();
        }
    }

    /// <summary>
    /// A lock that one thread may enter again while it holds it.
    /// </summary>
    public class CCriticalSection
    {
        private object sync = new object();

        public void Enter()
        {
            Monitor.Enter(this.sync);
        }

        public void Leave()
        {
            Monitor.Exit(this.sync);
        }
    }
}
