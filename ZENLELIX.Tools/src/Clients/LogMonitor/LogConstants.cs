namespace ZENLELIX.Tools.Clients.LogMonitor
{
    /// <summary>
    /// The logs the monitors read, and how many records the server sends at most in one
    /// notification.
    /// </summary>
    public static class LogConstants
    {
        public const LogType TransactionLogType = LogType.TransactionLog;
        public const LogType ComLogType = LogType.CommunicationsLog;
        public const uint MaxRecords = 100;
    }
}
