using System;
using System.Collections.Generic;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Messages that a native library hands to a callback on its own thread. EnqueueMessage keeps
    /// them in arrival order and raises OnMessageQueued; the receiver takes them with
    /// DequeueMessage on its own thread. SendMessage sends a message the other way.
    /// <para>Event 1 carries a message (the same event that SendMessage uses); a message is its
    /// session number, its type and its body, without a length in front.</para>
    /// </summary>
    public abstract class MessageQueue
    {
        public const uint MessageEventID = 1;

        readonly Queue<ZenlelixMsg> messages = new Queue<ZenlelixMsg>();

        public event EventHandler OnMessageQueued;

        public abstract void SendMessage(ZenlelixMsg msg);

        /// <summary>
        /// Queues a message of the connection and tells OnMessageQueued; 1 when it was queued, 0
        /// for an event that carries no message.
        /// </summary>
        protected uint EnqueueMessage(byte[] message, uint connID, uint eventID)
        {
            if (eventID != MessageEventID)
            {
                return 0;
            }
            lock (messages)
            {
                messages.Enqueue(new ZenlelixMsg(message));
            }
            OnMessageQueued?.Invoke(this, EventArgs.Empty);
            return 1;
        }

        /// <summary>
        /// The oldest queued message, or null when none is left.
        /// </summary>
        public ZenlelixMsg DequeueMessage()
        {
            lock (messages)
            {
                return messages.Count > 0 ? messages.Dequeue() : null;
            }
        }
    }
}
