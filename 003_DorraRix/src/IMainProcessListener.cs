namespace DorraRix
{
    /// <summary>
    /// Coordinates registered components and reports the process state. GetInitialized fetches what
    /// the process needs, and SendHeartbeat and Poll keep the link checked.
    /// </summary>
    public interface IMainProcessListener :
        IMainProcess
    {

        /**
         * Registers a process requester with the main process.
         */
        void RegisterComponentListener(IComponentListener requester);

        /**
         * Resets the main process.
         */
        void Reset();

        /**
         * Gets basic information important to main process.
         */
        void GetInitialized();

        /**
         * Gets whether the process is communicating.
         */
        bool IsCommunicating();

        /**
         * Gets whether the process is initializing.
         */
        bool IsInitializing();

        /**
         * Gets whether the process has completed initialization
         */
        bool IsInitialized();

        /**
         * Sends heartbeats.
         */
        void SendHeartbeat();

        /**
         * Enters a polling state.
         */
        void Poll();

    }
}
