using System.Collections.Generic;
using System.Linq;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Keeps the sessions of one connection: each session number has the handlers registered for it,
    /// messages are sent through the connection and each received message goes to the handlers of
    /// its SessionID.
    /// </summary>
    public class Router
    {
        readonly Dictionary<uint, List<IMessageHandler>> sessions = new Dictionary<uint, List<IMessageHandler>>();
        uint lastSessionNumber;

        public Router(IConnection connection)
        {
            Connection = connection;
            connection.MessageRouter = this;
        }

        public IConnection Connection { get; private set; }

        /// <summary>
        /// Registers the handler under a new session number and returns that number.
        /// </summary>
        public uint OpenSession(IMessageHandler handler)
        {
            lock (sessions)
            {
                lastSessionNumber++;
                sessions.Add(lastSessionNumber, new List<IMessageHandler> { handler });
                return lastSessionNumber;
            }
        }

        /// <summary>
        /// Registers one more handler under an existing session, so that its messages reach both.
        /// </summary>
        public void CloneSession(IMessageHandler handler, uint sessionNumber)
        {
            lock (sessions)
            {
                List<IMessageHandler> handlers;
                if (!sessions.TryGetValue(sessionNumber, out handlers))
                {
                    handlers = new List<IMessageHandler>();
                    sessions.Add(sessionNumber, handlers);
                }
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Removes the handler from the session; the session ends with its last handler.
        /// </summary>
        public void CloseSession(IMessageHandler handler, uint sessionNumber)
        {
            lock (sessions)
            {
                List<IMessageHandler> handlers;
                if (sessions.TryGetValue(sessionNumber, out handlers))
                {
                    handlers.Remove(handler);
                    if (handlers.Count == 0)
                    {
                        sessions.Remove(sessionNumber);
                    }
                }
            }
        }

        public void SendMessage(ZenlelixMsg msg)
        {
            Connection.SendMessage(msg);
        }

        /// <summary>
        /// Hands the message to each handler of its session, from the start of its body; a handler
        /// that does not handle it is told so. A message for an unknown session is dropped.
        /// </summary>
        public void RouteMessage(ZenlelixMsg msg)
        {
            List<IMessageHandler> handlers;
            lock (sessions)
            {
                if (!sessions.TryGetValue(msg.SessionID, out handlers))
                {
                    return;
                }
                handlers = handlers.ToList();
            }
            foreach (IMessageHandler handler in handlers)
            {
                msg.SetPositionToBody();
                if (!handler.HandleMessage(msg))
                {
                    handler.MessageWasNotHandled(this, msg);
                }
            }
        }
    }
}
