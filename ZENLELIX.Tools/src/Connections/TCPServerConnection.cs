/*
 * Opens a TCP client to a fixed host and port and turns the stream of received chunks into whole
 * length-prefixed messages. Open sets the static length-prefix flag, connects, starts the socket
 * listening and then starts a background thread running readMessages. That thread dequeues chunks,
 * reassembles messages and passes each one to route, which wraps it and hands it to MessageRouter.
 * Sends from any thread are serialised by sendLock. Close clears the reading flag, which ends the
 * reader loop within one dequeue wait, and closes the socket.
 */
using System;
using System.Threading;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Connections
{
    /// <summary>
    /// Connection to the network server over TCP. Every message is sent with its length in front
    /// (ZenlelixMsg.IncludeMessageLength); the received chunks are joined again into whole messages,
    /// each handed to the MessageRouter on the reader thread.
    /// </summary>
    public class TCPServerConnection : IServerConnection
    {
        readonly string host;
        readonly uint port;
        readonly object sendLock = new object();
        TCPAsyncSockClient socket;
        Thread readerThread;
        /// <summary>
        /// Volatile so that the reader thread sees the write made by Close without taking a lock.
        /// </summary>
        volatile bool reading;

        public TCPServerConnection(string host, uint port)
        {
            this.host = host;
            this.port = port;
        }

        public Router MessageRouter { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsOpen
        {
            // The short-circuit leaves socket unread while reading is false, so before Open
            // succeeds this gives false rather than an exception.
            get { return reading && socket.isSocketConnected; }
        }

        public event EventHandler OnAttemptingConnection;
        public event EventHandler OnConnected;
        public event EventHandler<ReasonEventArgs> OnConnectionFailed;
        public event EventHandler<ReasonEventArgs> OnConnectionClosed;
        public event EventHandler<ReasonEventArgs> OnError;

        /// <summary>
        /// Connects and starts reading; true once connected, false if the connection failed.
        /// </summary>
        public bool Open()
        {
            // A static flag on the message type, so from here on every message in the process is
            // built with its length prefix, not only the messages of this connection.
            ZenlelixMsg.IncludeMessageLength = true;
            OnAttemptingConnection?.Invoke(this, EventArgs.Empty);
            try
            {
                socket = new TCPAsyncSockClient(host, port);
            }
            catch (Exception e)
            {
                OnConnectionFailed?.Invoke(this, new ReasonEventArgs((uint)ErrorCodes.ConnectStartFailed, e.Message));
                return false;
            }
            if (!socket.isSocketConnected)
            {
                OnConnectionFailed?.Invoke(this, new ReasonEventArgs((uint)ErrorCodes.ConnectStartFailed,
                    string.Format("Could not connect to the server at {0}:{1}.", host, port)));
                return false;
            }
            // Set before the thread starts, so the loop in readMessages does not exit at once.
            reading = true;
            socket.StartListening();
            readerThread = new Thread(readMessages) { IsBackground = true };
            readerThread.Start();
            OnConnected?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Close()
        {
            if (reading)
            {
                reading = false;
                socket.Close();
            }
        }

        public void SendMessage(ZenlelixMsg msg)
        {
            byte[] bytes = msg.GetSendableMessage();
            lock (sendLock)
            {
                // Holding the lock keeps one message's bytes whole on the stream before another
                // sender's bytes start.
                socket.Send(bytes);
            }
        }

        /// <summary>
        /// Joins the received chunks and cuts whole messages from them by their length prefix.
        /// </summary>
        private void readMessages()
        {
            byte[] pending = new byte[0];
            while (reading)
            {
                // A null chunk means the wait of 100 passed with nothing received; looping back
                // rechecks reading, so a Close is noticed.
                byte[] chunk = socket.Packets.Dequeue(100);
                if (chunk == null)
                {
                    continue;
                }
                byte[] joined = new byte[pending.Length + chunk.Length];
                Buffer.BlockCopy(pending, 0, joined, 0, pending.Length);
                Buffer.BlockCopy(chunk, 0, joined, pending.Length, chunk.Length);
                pending = joined;

                int start = 0;
                // Each message is a 4-byte length followed by that many bytes, and the cut length
                // includes the prefix. For example, a prefix of 6 with 13 bytes pending yields a
                // 10-byte message and leaves 3 bytes, too few for another prefix, which are
                // carried into the next round.
                while (pending.Length - start >= 4)
                {
                    int length = 4 + (int)new ZenlelixStream(new byte[] { pending[start], pending[start + 1], pending[start + 2], pending[start + 3] }).ReadUInt31();
                    // A partial message stays in pending until later chunks complete it.
                    if (pending.Length - start < length)
                    {
                        break;
                    }
                    byte[] message = new byte[length];
                    Buffer.BlockCopy(pending, start, message, 0, length);
                    start += length;
                    route(message);
                }
                byte[] rest = new byte[pending.Length - start];
                Buffer.BlockCopy(pending, start, rest, 0, rest.Length);
                pending = rest;
            }
        }

        private void route(byte[] message)
        {
            try
            {
                // A failure while parsing or routing is reported through OnError, so one bad
                // message does not end the reader thread.
                MessageRouter.RouteMessage(new ZenlelixMsg(message));
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ReasonEventArgs((uint)ErrorCodes.MsgNotRead, e.Message));
            }
        }
    }
}
