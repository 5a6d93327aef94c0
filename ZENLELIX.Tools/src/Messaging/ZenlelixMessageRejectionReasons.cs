namespace ZENLELIX.Tools.Messaging
{
    public enum ZenlelixMessageRejectionReasons
    {
        /// <summary>
        /// Message Unsupported
        /// </summary>
        Unsupported = 1 ,

        /// <summary>
        /// Message Malformed
        /// </summary>
        Malformed = 2,

        /// <summary>
        /// Message Orphaned
        /// </summary>
        Orphaned = 3,

        /// <summary>
        /// Message Security Violation
        /// </summary>
        Security = 4
    }
}
