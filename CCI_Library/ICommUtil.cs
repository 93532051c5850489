namespace CCI_Library
{
    /// <summary>
    /// The owner of a PriorityCommUtil: it sends what the queue hands it, is told of time-outs and
    /// strike-outs, sends the heartbeat, initializes and reconnects, and gives the timings.
    /// </summary>
    public interface ICommUtil
    {
        void SendMessage(object msg);

        void FailedResponse();

        void Strikeout();

        void SendHeartbeat();

        void GetInitialized();

        bool IsInitialized();

        void Reconnect();

        /// <summary>
        /// Milliseconds between heartbeats.
        /// </summary>
        int GetHeartbeatTime();

        /// <summary>
        /// Milliseconds a request waits for its reply.
        /// </summary>
        int GetResponseTime();

        void sendTrace(string msg);
    }
}
