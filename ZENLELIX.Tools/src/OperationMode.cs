namespace ZENLELIX.Tools
{
    /// <summary>
    /// Specifies the operational mode for a robust client/server application.<br></br>
    /// The default mode is <term>omLocalOnly</term>.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// Restricts all operations to an internal loop-back address via TCP/IP. ( typically 127.0.0.1 )
        /// </summary>
        omLocalOnly = 1,

        /// <summary>
        /// Allows operations on an external TCP/IP address.
        /// </summary>
        omAllowRemote = 2
    }
}
