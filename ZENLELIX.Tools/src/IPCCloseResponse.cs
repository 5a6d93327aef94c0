namespace ZENLELIX.Tools
{
    /// <summary>
    /// Inter Process Communication Responses used to inform a client/server system to close.
    /// </summary>
    public enum IPCCloseResponse
    {
        /// <summary>
        /// Reply to a close request; zero means the close may go ahead.
        /// </summary>
        Ok = 0,
        CannotClose = 1,
        Cancel = 2
    }
}
