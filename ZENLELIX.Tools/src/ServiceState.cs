namespace ZENLELIX.Tools
{
    /// <summary>
    /// Represents the current state of a service on a local/remote PC
    /// </summary>
    // State of 0 means that the service is not installed
    public enum ServiceState
    {
        /// <summary>
        /// Zero is reserved for a service that is not installed.
        /// </summary>
        notInstalled = 0,
        startPending = 1,
        running = 2,
        continuePending = 3,
        pausePending = 4,
        paused = 5,
        stopPending = 6,
        stopped = 7
    }
}
