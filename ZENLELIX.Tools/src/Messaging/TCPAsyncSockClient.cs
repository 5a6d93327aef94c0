using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Asynchronous TCP client that connects in its constructor and, once StartListening is called,
    /// keeps one receive outstanding at a time, copying each received chunk into Packets.
    /// </summary>
    public class TCPAsyncSockClient
    {
        /// <summary>
        /// Each instance has its own wait handles, so clients connecting, sending or receiving at
        /// the same time do not release each other's waits.
        /// </summary>
        ManualResetEvent connectDone = new ManualResetEvent(false);
        ManualResetEvent sendDone = new ManualResetEvent(false);
        ManualResetEvent receiveDone = new ManualResetEvent(false);
        Socket mySocket = null;
        volatile bool Listening;
        Thread ListenThread;
        public bool isSocketConnected { get; protected set; }
        public PacketQueue Packets { get; protected set; } = new PacketQueue();
        private uint myPort = 3000;
        private string myIPAddr = "127.0.0.1";
        /// <summary>
        /// Receive chunk size is 2048 bytes; a larger message arrives as several Packets entries
        /// and is not reassembled here.
        /// </summary>
        byte[] WorkingBuffer = new byte[1024 * 2];
        /// <summary>
        /// Starts true so the listen loop issues its first BeginReceive at once; ReceiveCallback
        /// sets it back to true after each received chunk has been copied.
        /// </summary>
        volatile bool ReceiveEnded = true;
        object QueueMutex = new object();

        public TCPAsyncSockClient(string IPAddrOrName, uint Port)
        {
            myIPAddr = IPAddrOrName;
            myPort = Port;

            // Rewrites myIPAddr to a literal address before IPAddress.Parse below, because Parse
            // throws on host names such as "localhost".
            ResolveIPServerName();

            try
            {
                IPEndPoint EndPoint = new IPEndPoint(IPAddress.Parse(myIPAddr), Convert.ToInt32(myPort));
                switch (EndPoint.AddressFamily)
                {
                    case AddressFamily.InterNetworkV6:
                        mySocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream,
                            ProtocolType.Tcp);
                        break;
                    default:
                        mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                            ProtocolType.Tcp);
                        break;
                }

                // Reset before BeginConnect so WaitOne only returns after this connect attempt
                // completes.
                connectDone.Reset();
                mySocket.BeginConnect(EndPoint, ConnectCallback, mySocket);
                // Blocks the constructor until ConnectCallback signals; this happens whether or
                // not the connect succeeded.
                connectDone.WaitOne();
                // The callback swallows a failed EndConnect, so the socket tells whether it
                // connected.
                isSocketConnected = mySocket.Connected;

            }
            catch (Exception e)
            {
                // Any error (a SocketException, or a FormatException from Parse when the host gave
                // no usable address) leaves the client unconnected; only a SocketException has a code.
                SocketException SockEx = e.GetBaseException() as SocketException;
                int ErrCode = SockEx != null ? SockEx.ErrorCode : 0;
                return;
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                mySocket.EndConnect(ar);
            }
            catch (Exception e)
            {
                Exception InnerEc = e.InnerException;
            }
            finally
            {
                // Signalled in finally so the constructor never waits forever, even if EndConnect
                // throws.
                connectDone.Set();
            }
        }
        /// <summary>
        /// An IPv6 literal is left as is; an IPv4 literal falls through unchanged; any other text
        /// is resolved through DNS.
        /// </summary>
        private void ResolveIPServerName()
        {
            IPAddress TempAdd;
            IPAddress.TryParse(myIPAddr, out TempAdd);
            if (TempAdd != null)
            {
                if (TempAdd.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return;
                }
            }
            else
            {
                //localhost is really the only thing that the generic text ip check wont pass. explicitly overide this...
                if (myIPAddr == "localhost")
                {
                    IPAddress[] AddressArray = Dns.GetHostAddresses("localhost");
                    string IPv6 = "";
                    string IPv4 = "";
                    foreach (IPAddress tempAdd in AddressArray)
                    {
                        // Only loopback addresses are kept, and IPv4 is preferred below, so
                        // "localhost" normally becomes the IPv4 loopback address.
                        if (IPAddress.IsLoopback(tempAdd))
                        {
                            if (tempAdd.AddressFamily == AddressFamily.InterNetworkV6)
                                IPv6 = tempAdd.ToString();

                            else
                                IPv4 = tempAdd.ToString();
                        }
                    }

                    if (IPv4 != "")
                        myIPAddr = IPv4;

                    else if (IPv6 != "")
                        myIPAddr = IPv6;

                    // Still "localhost" means DNS returned no loopback address, so the machine's
                    // own host name is resolved instead.
                    if (myIPAddr == "localhost")
                    {
                        myIPAddr = Dns.GetHostName();
                        ExtractIPFromServerName();
                    }
                }
                else if (myIPAddr != "localhost")
                {
                    ExtractIPFromServerName();
                }
            }
        }

        private void ExtractIPFromServerName()
        {
            IPAddress[] ipAddress = Dns.GetHostAddresses(myIPAddr);

            // With a single result it is used as is, even if it is loopback or link-local.
            if (ipAddress.Length == 1)
            {
                myIPAddr = ipAddress[0].ToString();
            }
            else
            {
                string StrIP4Add = "";
                string StrIP6Add = "";
                for (int a = 0; a < ipAddress.Length; a++)
                {
                    if (ipAddress[a].AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Takes the first non-loopback IPv4 address and the first non-link-local
                        // IPv6 address, and stops once both are found.
                        if (StrIP4Add == "" && IPAddress.IsLoopback(ipAddress[a]) == false)
                            StrIP4Add = ipAddress[a].ToString();
                    }
                    else if (ipAddress[a].AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        if (StrIP6Add == "" && ipAddress[a].IsIPv6LinkLocal == false)
                            StrIP6Add = ipAddress[a].ToString();
                    }
                    if (StrIP4Add != "" && StrIP6Add != "")
                        break;
                }
                // IPv4 wins over IPv6; if neither qualified, myIPAddr becomes empty and
                // IPAddress.Parse in the constructor throws.
                if (StrIP4Add != "")
                    myIPAddr = StrIP4Add;

                else
                    myIPAddr = StrIP6Add;
            }
        }

        private string RemoveIPv6Brackets(string IPv6Address)
        {
            return IPv6Address.TrimStart('[').TrimEnd(']');
        }

        public void Send(byte[] theBytesToSend)
        {
            if (mySocket.Connected && isSocketConnected)
            {
                sendDone.Reset();
                mySocket.BeginSend(theBytesToSend, 0, theBytesToSend.Length, 0, SendCallback, mySocket);
                // Send is synchronous from the caller's view: it blocks until SendCallback
                // signals.
                sendDone.WaitOne();
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            // If Close ran before this callback, EndSend is skipped and sendDone is not set.
            if (isSocketConnected)
            {
                // A failed send (e.g. the peer reset the connection) must not escape this
                // thread-pool callback, which would end the process; Send is released either way.
                try
                {
                    int bytesSent = mySocket.EndSend(ar);
                }
                catch (SocketException sockete)
                {
                }
                sendDone.Set();
            }
        }

        public void StartListening()
        {
            Listening = true;
            ListenThread = new Thread(ListenLoop);
            ListenThread.IsBackground = true;
            ListenThread.Start();
        }

        /// <summary>
        /// Polls every 10 ms and starts a new receive only after the previous one has ended, so at
        /// most one BeginReceive is outstanding.
        /// </summary>
        private void ListenLoop()
        {
            while (Listening)
            {
                Thread.Sleep(10);
                while (ReceiveEnded)
                {
                    ReceiveEnded = false;
                    try
                    {
                        mySocket.BeginReceive(WorkingBuffer, 0, WorkingBuffer.Length, 0, ReceiveCallback, mySocket);
                    }
                    catch (Exception ex)
                    {

                    }
                    // receiveDone is set but never reset in this class, so after the first receive
                    // this wait no longer blocks.
                    receiveDone.WaitOne();
                }
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            // If the client is closed or disconnected, EndReceive is skipped, ReceiveEnded stays
            // false, and no further receives are started.
            if (isSocketConnected && mySocket.Connected && mySocket != null)
            {
                // Holding the lock keeps the copy out of WorkingBuffer and the enqueue together.
                lock (QueueMutex)
                {

                    int size = 0;
                    try
                    {
                        size = mySocket.EndReceive(ar);
                    }
                    catch (SocketException sockete)
                    {
                        // A receive error (e.g. the peer reset the connection) leaves the client
                        // unconnected and ends the listen loop.
                        isSocketConnected = false;
                        Listening = false;
                        return;
                    }
                    catch (Exception ex)
                    {
                        return;
                    }
                    // A size of 0 means the peer closed the connection; nothing is queued, the
                    // client is no longer connected and the listen loop ends.
                    if (size > 0)
                    {
                        byte[] PB = new byte[size];
                        Array.Copy(WorkingBuffer, PB, size);
                        Packets.Enqueue(PB);
                        // Set only once the chunk is copied out of WorkingBuffer, so the listen
                        // loop's next receive cannot overwrite it during the copy.
                        ReceiveEnded = true;
                        receiveDone.Set();
                    }
                    else
                    {
                        isSocketConnected = false;
                        Listening = false;
                        receiveDone.Set();
                    }
                }
            }
        }

        public void StopListening()
        {
            // Only clears the flag; the loop exits after the current receive completes and its 10
            // ms poll.
            Listening = false;
        }

        public void Close()
        {
            Listening = false;
            isSocketConnected = false;
            // Shutdown throws if the socket never connected or the peer reset it; the socket is
            // closed all the same.
            try
            {
                mySocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            mySocket.Close();
            mySocket.Dispose();
        }
    }
}
