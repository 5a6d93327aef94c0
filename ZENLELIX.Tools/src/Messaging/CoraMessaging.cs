using System.Net.Mail;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Used to tell the engine to either send a message or notify LN to cancel the send message operation.
    /// </summary>
    public enum CoraMessaging
    {
        /// <summary>
        /// Tells the LN enging to send a message.
        /// </summary>
        Message = 1,

        /// <summary>
        /// Tells the LN engine to cancel the LN message.
        /// </summary>
        Cancelled = 2
    }

    /// <summary>
    /// Error codes for sendCoraMessagingNotification.
    /// <remarks>sendCoraMessagingNotification.</remarks>
    /// </summary>
    public enum CoraMessagingReturn
    {
        /// <summary>
        /// The message is okay, do whatever
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// The service requestor has closed its session with the LoggerNet server.
        /// ( as far as we know, this will never happen )
        /// </summary>
        InvalidConnID = 2,

        /// <summary>
        /// The event ID is unknown
        /// </summary>
        InvalidEventID = 3
    }
}
