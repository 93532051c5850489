using System;
using System.Collections.Generic;
using System.Threading;

namespace CCI_Library
{
    /// <summary>
    /// Hands queued requests to its owner one at a time, level 0 before level 1 and first in first
    /// out within a level, and keeps the link checked: a response time-out, strikes, a heartbeat and
    /// a reconnection timer. Safe across threads; the owner is always called outside the lock.
    /// </summary>
    public class PriorityCommUtil<T> : IDisposable
    {
        private const int MAX_STRIKES = 3;                  // consecutive time-outs that strike out
        private const int RECONNECT_TIME = 5000;            // 5 seconds between reconnection attempts

        private ICommUtil owner;
        private List<Queue<T>> queues;                      // one queue a priority level
        private object sync;
        private bool awaiting;                              // a request is out and its reply not in
        private int sent;                                   // numbers each request sent, so a late time-out is known
        private int strikes;
        private bool ready;
        private Timer responseTimer;
        private Timer heartbeatTimer;
        private Timer reconnectTimer;

        /// <summary>
        /// When set, the owner is asked to initialize at Start and with each heartbeat until it
        /// reports itself initialized.
        /// </summary>
        public bool AutoInitialize { get; set; }

        public PriorityCommUtil(ICommUtil owner, ushort levels)
        {
            this.owner = owner;
            this.queues = new List<Queue<T>>();
            for (int i = 0; i < levels; i++)
            {
                this.queues.Add(new Queue<T>());
            }
            this.sync = new object();
        }

        public bool IsReady()
        {
            lock (this.sync) { return this.ready; }
        }

        /// <summary>
        /// Queues at the given level, or the last level when it is higher. Sends at once when no
        /// reply is awaited, started or not.
        /// </summary>
        public void Enqueue(T item, ushort priority)
        {
            lock (this.sync)
            {
                this.queues[Math.Min(priority, this.queues.Count - 1)].Enqueue(item);
            }
            this.SendNext();
        }

        /// <summary>
        /// The awaited request is answered: the row of time-outs is broken and the next one goes out.
        /// </summary>
        public void GoodResponse()
        {
            lock (this.sync)
            {
                this.awaiting = false;
                this.strikes = 0;
                StopTimer(ref this.responseTimer);
            }
            this.SendNext();
        }

        public void ReceivedHeartbeat()
        {
            lock (this.sync) { this.strikes = 0; }
        }

        public void Start()
        {
            int heartbeatTime = this.owner.GetHeartbeatTime();
            lock (this.sync)
            {
                this.ready = true;
                StopTimer(ref this.heartbeatTimer);
                this.heartbeatTimer = new Timer(this.HeartbeatTimerEvent, null, heartbeatTime, heartbeatTime);
            }
            this.Heartbeat();
        }

        public void Stop()
        {
            lock (this.sync)
            {
                this.ready = false;
                StopTimer(ref this.heartbeatTimer);
            }
        }

        /// <summary>
        /// Drops everything queued and the awaited request.
        /// </summary>
        public void Clear()
        {
            lock (this.sync)
            {
                foreach (Queue<T> queue in this.queues)
                {
                    queue.Clear();
                }
                this.awaiting = false;
                StopTimer(ref this.responseTimer);
            }
        }

        /// <summary>
        /// Calls the owner's Reconnect every RECONNECT_TIME until stopped; a running timer is kept.
        /// </summary>
        public void StartReconnectionTimer()
        {
            lock (this.sync)
            {
                if (this.reconnectTimer == null) this.reconnectTimer = new Timer(this.ReconnectTimerEvent, null, RECONNECT_TIME, RECONNECT_TIME);
            }
        }

        public void StopReconnectionTimer()
        {
            lock (this.sync) { StopTimer(ref this.reconnectTimer); }
        }

        private void SendNext()
        {
            int responseTime = this.owner.GetResponseTime();
            T item;
            lock (this.sync)
            {
                if (this.awaiting) return;
                Queue<T> queue = this.queues.Find(x => x.Count > 0);
                if (queue == null) return;

                item = queue.Dequeue();
                this.awaiting = true;
                this.sent++;
                StopTimer(ref this.responseTimer);
                this.responseTimer = new Timer(this.ResponseTimerEvent, this.sent, responseTime, Timeout.Infinite);
            }
            this.owner.SendMessage(item);
        }

        private void ResponseTimerEvent(object number)
        {
            bool strikeout;
            lock (this.sync)
            {
                // A time-out of a request that has since been answered or cleared is stale.
                if (!this.awaiting || (int)number != this.sent) return;
                this.awaiting = false;
                this.strikes++;
                strikeout = this.strikes >= MAX_STRIKES;
                if (strikeout) this.strikes = 0;
            }
            this.owner.sendTrace(string.Format("PriorityCommUtil.NoResponse{0}", strikeout ? ".Strikeout" : string.Empty));
            this.owner.FailedResponse();
            if (strikeout) this.owner.Strikeout();
            this.SendNext();
        }

        private void HeartbeatTimerEvent(object state)
        {
            this.Heartbeat();
        }

        private void Heartbeat()
        {
            this.owner.SendHeartbeat();
            if (this.AutoInitialize && !this.owner.IsInitialized()) this.owner.GetInitialized();
        }

        private void ReconnectTimerEvent(object state)
        {
            this.owner.Reconnect();
        }

        private static void StopTimer(ref Timer timer)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        public void Dispose()
        {
            lock (this.sync)
            {
                this.ready = false;
                StopTimer(ref this.responseTimer);
                StopTimer(ref this.heartbeatTimer);
                StopTimer(ref this.reconnectTimer);
            }
        }
    }
}
