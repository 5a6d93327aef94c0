namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Negative -1 signals lost connection; zero and up are normal outcomes.
    /// </summary>
    public enum DeviceConnectionResponse
    {
        /// <summary>
        /// Unable to connect starting a transaction ( id = -1 )
        /// </summary>
        ConnectionLost = -1,

        /// <summary>
        /// Connected
        /// </summary>
        Connected = 0,

        /// <summary>
        /// Transaction Started
        /// </summary>
        TransactionStarted = 1,

        /// <summary>
        /// Duplicate transaction ( id = 2 )
        /// </summary>
        DuplicateTransaction = 2,

        /// <summary>
        /// Transaction not supported ( unknown commmand )
        /// </summary>
        TransactionNotSupported = 3,

        /// <summary>
        /// Transaction not supported on this device
        /// </summary>
        TransactionNotSupportedOnNetwork = 4
    }
}
