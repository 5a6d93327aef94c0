namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Defines the three notifications that a message handler uses when communicating with it.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Handles the message type desired or rejects it, when done or rejected return true or false.
        /// </summary>
        bool HandleMessage(ZenlelixMsg msg);

        /// <summary>
        /// Tells the message handler that one of its associated messages was not handled by the handler it was intended for.
        /// </summary>
        void MessageWasNotHandled(object sender, ZenlelixMsg msg);

        /// <summary>
        /// Occurs when a handler of the native protocol detects a closed session.
        /// </summary>
        void ClosedSessionNotification(object sender, ReasonEventArgs args);

        
    }
}
