// Stand-in for the data-logger network server (see Program.cs): the core. It accepts TCP clients on
// loopback, cuts their byte stream into messages by the length in front of each, keeps each
// client's sessions, and hands every message to the method marked [Handles(type)] for its type.
// Each area of the server lives in its own part of StandInServer (LogOn.cs, NetworkMap.cs, ...)
// and adds fields to Session in its own part of that class too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    /// <summary>
    /// Marks a method (Session, ZenlelixMsg) of StandInServer as the handler of one message type
    /// (any message enum member). Only QueryServer, LogOn and SessionClose are handled before the
    /// session has logged on (BeforeLogOn); other messages are refused until then.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    class HandlesAttribute : Attribute
    {
        public HandlesAttribute(object messageType)
        {
            MessageType = Convert.ToUInt32(messageType);
        }

        public uint MessageType { get; private set; }

        public bool BeforeLogOn { get; set; }
    }

    /// <summary>
    /// One TCP client of the stand-in and its sessions by number.
    /// </summary>
    class Connection
    {
        readonly Stream stream;

        public Connection(Stream stream)
        {
            this.stream = stream;
        }

        public Dictionary<uint, Session> Sessions { get; } = new Dictionary<uint, Session>();

        public bool IsOpen { get; set; } = true;

        public void Send(ZenlelixMsg msg)
        {
            byte[] bytes = msg.GetSendableMessage();
            lock (stream)
            {
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (IOException)
                {
                    IsOpen = false;
                }
            }
        }
    }

    /// <summary>
    /// A session of one connection: a server session, or one opened for a device.
    /// </summary>
    partial class Session
    {
        public Connection Connection { get; set; }
        public uint Number { get; set; }
        public bool LoggedOn { get; set; }
    }

    partial class StandInServer
    {
        readonly int port;
        readonly Dictionary<string, string> settings;
        readonly Dictionary<uint, MethodInfo> handlers = new Dictionary<uint, MethodInfo>();
        readonly List<Connection> connections = new List<Connection>();

        public StandInServer(int port, Dictionary<string, string> settings)
        {
            this.port = port;
            this.settings = settings;
            ZenlelixMsg.IncludeMessageLength = true;
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                HandlesAttribute handles = method.GetCustomAttribute<HandlesAttribute>();
                if (handles != null)
                {
                    handlers.Add(handles.MessageType, method);
                }
            }
        }

        public void Run()
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The value of a name=value setting from the command line, or the default.
        /// </summary>
        string Setting(string name, string defaultValue)
        {
            string value;
            return settings.TryGetValue(name, out value) ? value : defaultValue;
        }

        /// <summary>
        /// All sessions of all open connections.
        /// </summary>
        IEnumerable<Session> AllSessions
        {
            get { return connections.Where(c => c.IsOpen).SelectMany(c => c.Sessions.Values).ToList(); }
        }

        static ZenlelixMsg NewMessage(object messageType)
        {
            return new ZenlelixMsg(Convert.ToUInt32(messageType));
        }

        static void Send(Session session, ZenlelixMsg msg)
        {
            msg.SessionID = session.Number;
            session.Connection.Send(msg);
        }

        static void Reject(Session session, uint messageType, ZenlelixMessageRejectionReasons reason)
        {
            ZenlelixMsg msg = NewMessage(ZenlelixMessageType.ZenlelixMsgMessageRejectedNotification);
            msg.AppendUInt4((uint)reason);
            msg.AppendUInt4(messageType);
            Send(session, msg);
        }

        void serve(TcpClient client)
        {
            Stream stream = client.GetStream();
            var connection = new Connection(stream);
            lock (this)
            {
                connections.Add(connection);
            }
            try
            {
                while (true)
                {
                    byte[] length = readExactly(stream, 4);
                    if (length == null)
                    {
                        break;
                    }
                    byte[] body = readExactly(stream, (int)new ZenlelixStream(length).ReadUInt31());
                    if (body == null)
                    {
                        break;
                    }
                    var message = new ZenlelixMsg(length.Concat(body).ToArray());
                    lock (this)
                    {
                        dispatch(connection, message);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (this)
            {
                connection.IsOpen = false;
                connections.Remove(connection);
            }
            client.Close();
        }

        static byte[] readExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        void dispatch(Connection connection, ZenlelixMsg msg)
        {
            Session session;
            if (!connection.Sessions.TryGetValue(msg.SessionID, out session))
            {
                session = new Session { Connection = connection, Number = msg.SessionID };
                connection.Sessions.Add(msg.SessionID, session);
            }
            logDeviceMessage(session, msg);

            MethodInfo handler;
            if (!handlers.TryGetValue(msg.MessageType, out handler))
            {
                Console.WriteLine("session {0}: message type {1} unsupported", session.Number, msg.MessageType);
                Reject(session, msg.MessageType, ZenlelixMessageRejectionReasons.Unsupported);
                return;
            }
            Console.WriteLine("session {0}: {1}", session.Number, handler.Name);
            if (!session.LoggedOn && !handler.GetCustomAttribute<HandlesAttribute>().BeforeLogOn)
            {
                Reject(session, msg.MessageType, ZenlelixMessageRejectionReasons.Security);
                return;
            }
            try
            {
                handler.Invoke(this, new object[] { session, msg });
            }
            catch (TargetInvocationException e) when (e.InnerException is EndOfStreamException)
            {
                Reject(session, msg.MessageType, ZenlelixMessageRejectionReasons.Malformed);
            }
        }
    }
}
