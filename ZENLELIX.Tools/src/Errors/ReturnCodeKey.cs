namespace ZENLELIX.Tools.Errors
{
    /// <summary>
    /// Return codes of the server's acknowledgements.
    /// </summary>
    public enum ReturnCodeKey
    {
        /// <summary>
        /// The command succeeded (LoggerNetResponseOpenDeviceByID.SessionOpened).
        /// </summary>
        ZenlelixEomSucceeded = 1
    }
}
