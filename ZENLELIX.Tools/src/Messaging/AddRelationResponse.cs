namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Result of adding a relation; Unsupported means the server lacks the command.
    /// </summary>
    public enum AddRelationResponse
    {
        /// <summary>
        /// Relation Added
        /// </summary>
        Success = 1,

        /// <summary>
        /// Notification has already been started
        /// </summary>
        AlreadyStarted = 2,

        /// <summary>
        /// Command not supported by server.
        /// </summary>
        Unsupported = 3
    }
}
