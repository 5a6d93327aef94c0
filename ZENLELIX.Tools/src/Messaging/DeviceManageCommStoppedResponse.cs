namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Reasons a manage-comm transaction stopped; only ClientStopped follows a client request.
    /// </summary>
    public enum DeviceManageCommStoppedResponse
    {
        /// <summary>
        /// Manage command stopped
        /// </summary>
        ClientStopped = 1,

        /// <summary>
        /// Transaction number is not unique in the host session
        /// </summary>
        InvalidTransNum = 2,

        /// <summary>
        /// client attempted to stop transaction immediately after manage commands were sent
        /// </summary>
        PendingOperation = 3,

        /// <summary>
        /// Device was contacted (or attempted to contact) while comms were disabled
        /// </summary>
        CommDisabled = 4,

        /// <summary>
        /// Device is not reachable by transaction's 'path'
        /// </summary>
        NotReachable = 5,

        /// <summary>
        /// Device is forced offline because the transaction had the device forced online too long
        /// </summary>
        MaxTimeOnline = 6
    }
}
