namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Used to describe how the logger should respond to a resetCollectAreaSettings command
    /// </summary>
    public enum CollectAreaPersistance
    {
        /// <summary>
        /// the logger will try to return back to the default value for the area
        /// </summary>
        LoggerFeature = 1,

        /// <summary>
        /// the logger will set the value back to the one that appears in the setup file
        /// </summary>
        TableDefBound = 2,

        /// <summary>
        /// removes the area if someone created this area, otherwise revert back to the default
        /// </summary>
        ClientCreated = 3,

        /// <summary>
        /// removes this collect area
        /// </summary>
        TransactionCreated = 4
    }
}
