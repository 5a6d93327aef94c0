/*
 * Tests the message layer without a live server. The appends and reads of ZenlelixStream must
 * round-trip every field type with the most significant byte first. Router and TCPServerConnection
 * must rebuild messages that arrive split across TCP reads, and must report connections that fail
 * or are dropped. The commands and notifications of LoggerNetBase must use, and dispatch to, the
 * right message types. Three small doubles stand between the code and the network: Recorder
 * collects routed messages, SentMessages records the types passed to SendMessage, and Notified
 * overrides notification handlers to log their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.Messaging
{
    /// <summary>
    /// In the stand-in collection, because TCPServerConnection.Open and ServerDllConnection set the
    /// process-wide ZenlelixMsg.IncludeMessageLength, so these tests must not run beside the
    /// in-process server's.
    /// </summary>
    [Collection("StandIn")]
    public class MessageFormatTests
    {
        [Fact]
        public void EachAppendIsReadBackByItsRead_MostSignificantByteFirst()
        {
            var stream = new ZenlelixStream();
            // 0x01020304 is written first so that the first four bytes show the byte order; most
            // significant byte first gives 1, 2, 3, 4.
            stream.AppendUInt31(0x01020304);
            stream.AppendUInt4(uint.MaxValue);
            stream.AppendInt4(-5);
            stream.AppendInt8(-1234567890123L);
            stream.AppendUInt2(0xBEEF);
            stream.AppendBool(true);
            stream.AppendByte(200);
            stream.AppendAscii('Z');
            stream.AppendAsciiString("station");
            stream.AppendUnicodeString("Stätion");
            stream.AppendIeee4(-2.5f);
            // Only the first 3 of the 4 bytes are appended, so reading 3 bytes back returns 9, 8,
            // 7.
            stream.AppendByteArray(new byte[] { 9, 8, 7, 6 }, 3);
            // A time with milliseconds goes through DateTimeToNanoSecondsSinceJan1990 and comes
            // back through ReadZenlelixTime, which must keep the milliseconds.
            stream.AppendInt8(ZENLELIX.Tools.Conversion.DateTimeToNanoSecondsSinceJan1990(new DateTime(2020, 5, 6, 7, 8, 9, 10)));
            // 0xFFFE is written unsigned and read back signed as -2, since both reads see the same
            // two bytes.
            stream.AppendUInt2(0xFFFE);

            byte[] bytes = stream.ToArray();
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes.Take(4));

            var read = new ZenlelixStream(bytes);
            Assert.Equal(0x01020304u, read.ReadUInt31());
            Assert.Equal(uint.MaxValue, read.ReadUInt4());
            Assert.Equal(-5, read.ReadInt4());
            Assert.Equal(-1234567890123L, read.ReadInt8());
            Assert.Equal((ushort)0xBEEF, read.ReadUInt2());
            Assert.True(read.ReadBool());
            Assert.Equal((byte)200, read.ReadByte());
            Assert.Equal('Z', read.ReadAscii());
            Assert.Equal("station", read.ReadAsciiString());
            Assert.Equal("Stätion", read.ReadUnicodeString());
            Assert.Equal(-2.5f, read.ReadIeee4());
            Assert.Equal(new byte[] { 9, 8, 7 }, read.ReadByteArray(3));
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, 10), read.ReadZenlelixTime());
            Assert.Equal((short)-2, read.ReadInt2());
            // Reading past the last byte throws EndOfStreamException rather than returning a
            // default value.
            Assert.Throws<System.IO.EndOfStreamException>(() => read.ReadByte());
        }

        /// <summary>
        /// This IMessageHandler records each routed message as its type and text, and releases the
        /// semaphore once per message, so the test can wait for a given count.
        /// </summary>
        class Recorder : IMessageHandler
        {
            public readonly List<string> Messages = new List<string>();
            public readonly SemaphoreSlim Received = new SemaphoreSlim(0);

            public bool HandleMessage(ZenlelixMsg msg)
            {
                Messages.Add(msg.MessageType + ":" + msg.ReadAsciiString());
                Received.Release();
                return true;
            }

            public void MessageWasNotHandled(object sender, ZenlelixMsg msg)
            {
            }

            public void ClosedSessionNotification(object sender, ReasonEventArgs args)
            {
            }
        }

        [Fact]
        public void MessagesSplitAcrossReads_AreReassembledWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener binds to port 0 so the system picks a free port, and the connection is
            // pointed at whichever port it got.
            var connection = new TCPServerConnection("127.0.0.1", (uint)((IPEndPoint)listener.LocalEndpoint).Port);
            var router = new Router(connection);
            var recorder = new Recorder();
            // The session is opened on the router before the connection is opened, so the recorder
            // is already registered when the first bytes arrive.
            uint session = router.OpenSession(recorder);
            Assert.True(connection.Open());

            using (TcpClient peer = listener.AcceptTcpClient())
            {
                var bytes = new List<byte>();
                foreach (string text in new[] { "first message", "second" })
                {
                    var msg = new ZenlelixMsg(77);
                    msg.SessionID = session;
                    msg.AppendAsciiString(text);
                    bytes.AddRange(msg.GetSendableMessage());
                }
                NetworkStream stream = peer.GetStream();
                // Each pair is an offset and a count: 2 bytes, then 19, then the rest from byte
                // 21; the pauses push each piece into its own read, so the receiver must hold
                // partial bytes until a whole message is in.
                foreach (int[] piece in new[] { new[] { 0, 2 }, new[] { 2, 19 }, new[] { 21, bytes.Count - 21 } })
                {
                    stream.Write(bytes.ToArray(), piece[0], piece[1]);
                    stream.Flush();
                    Thread.Sleep(100);
                }

                // There is one wait for each message, and both messages must arrive in order with
                // their type and text intact.
                Assert.True(recorder.Received.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(recorder.Received.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(new[] { "77:first message", "77:second" }, recorder.Messages);
            }
            connection.Close();
            listener.Stop();
        }

        [Fact]
        public void AConnectionThatCannotBeMade_LeavesTheClientUnconnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Starting and then stopping a listener yields a port that nothing listens on.
            uint closedPort = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var connection = new TCPServerConnection("127.0.0.1", closedPort);
            ReasonEventArgs failed = null;
            connection.OnConnectionFailed += (sender, e) => failed = e;
            Assert.False(connection.Open());
            // A refused connect makes Open return false and raises OnConnectionFailed with
            // ConnectStartFailed and a reason saying the connect failed.
            Assert.Equal((uint)ErrorCodes.ConnectStartFailed, failed.code);
            Assert.Contains("Could not connect", failed.reason);

            // Port 70000 is above 65535, and the socket client must end up unconnected rather than
            // throw.
            Assert.False(new TCPAsyncSockClient("127.0.0.1", 70000).isSocketConnected);
            // Closing a client that never connected must not throw.
            new TCPAsyncSockClient("127.0.0.1", closedPort).Close();
        }

        [Fact]
        public void APeerThatClosesOrResetsTheConnection_EndsIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // With false the peer socket closes gracefully; with true and a zero linger time,
            // Close sends a reset instead. In both cases the connection must notice within five
            // seconds and report IsOpen as false.
            foreach (bool reset in new[] { false, true })
            {
                var connection = new TCPServerConnection("127.0.0.1", (uint)((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(connection.Open());
                using (Socket peer = listener.AcceptSocket())
                {
                    peer.LingerState = new LingerOption(reset, 0);
                }
                Assert.True(SpinWait.SpinUntil(() => !connection.IsOpen, TimeSpan.FromSeconds(5)), reset ? "reset" : "closed");
                connection.Close();
            }

            // Send and Close must still run without throwing on a socket client whose peer has
            // reset the connection.
            var client = new TCPAsyncSockClient("127.0.0.1", (uint)((IPEndPoint)listener.LocalEndpoint).Port);
            using (Socket peer = listener.AcceptSocket())
            {
                peer.LingerState = new LingerOption(true, 0);
            }
            Thread.Sleep(200);
            client.Send(new byte[] { 1, 2, 3, 4 });
            client.Close();
            listener.Stop();
        }

        /// <summary>
        /// This IConnection is always open and only records message types; its events have empty
        /// accessors, so any handler attached to them is dropped.
        /// </summary>
        class SentMessages : IConnection
        {
            public readonly List<uint> Types = new List<uint>();
            public Router MessageRouter { get; set; }
            public bool IsOpen { get { return true; } }
            public bool Open() { return true; }
            public void Close() { }
            public void SendMessage(ZenlelixMsg msg) { Types.Add(msg.MessageType); }
            public event EventHandler OnAttemptingConnection { add { } remove { } }
            public event EventHandler OnConnected { add { } remove { } }
            public event EventHandler<ReasonEventArgs> OnConnectionFailed { add { } remove { } }
            public event EventHandler<ReasonEventArgs> OnConnectionClosed { add { } remove { } }
            public event EventHandler<ReasonEventArgs> OnError { add { } remove { } }
        }

        [Fact]
        public void Commands_SendTheirOwnMessageTypes()
        {
            var sent = new SentMessages();
            var server = new LoggerNetBase();
            server.OpenSession(new Router(sent));
            var security = new SecurityBase(server);
            // Opening the session and building SecurityBase may send messages of their own, so the
            // list is cleared to keep only the two commands below.
            sent.Types.Clear();

            security.MonitorStatusStopCmd(1);
            server.OpenDataBrokerSessionCmd(2, 5, 6);
            // Each command must send its own message type, in the order the calls were made.
            Assert.Equal(new[] { (uint)LoggerNetSecurity2Messages.MonitorStatusStopCmd,
                (uint)LoggerNetServerMessages.OpenDataBrokerSessionCmd }, sent.Types);
        }

        /// <summary>
        /// Overrides the protected notification handlers, so the test can see which handler the
        /// dispatch reached and with which arguments.
        /// </summary>
        class Notified : LoggerNetBase
        {
            public readonly List<string> Calls = new List<string>();

            protected override void enumeratePakBusRoutersStoppedNotification(object sender, TransRespEventArgs args)
            {
                Calls.Add("routers stopped " + args.transactionNumber + " " + args.responseCode);
            }

            protected override void enumeratePakbusRouterNamesStoppedNotification(object sender, TransEventArgs args)
            {
                Calls.Add("router names stopped " + args.transactionNumber);
            }

            protected override void enumerateSubnetViewsStoppedNotification(object sender, MsgTransEventArgs args, bool flag)
            {
                Calls.Add("subnet views stopped " + args.transactionNumber + " " + flag);
            }
        }

        [Fact]
        public void ServerNotifications_ReachTheirOwnHandlers()
        {
            var client = new Notified();
            var msg = new ZenlelixMsg((uint)LoggerNetServerMessages.EnumeratePakBusRoutersStoppedNotification);
            msg.AppendUInt4(7);
            msg.AppendUInt4(2);
            // SetPositionToBody moves reading to the first body field, so the handler reads 7 as
            // the transaction number and 2 as the response code.
            msg.SetPositionToBody();
            Assert.True(client.HandleMessage(msg));

            msg = new ZenlelixMsg((uint)LoggerNetServerMessages.EnumerateSubnetViewsStoppedNotification);
            msg.AppendUInt4(8);
            msg.AppendBool(true);
            msg.SetPositionToBody();
            Assert.True(client.HandleMessage(msg));
            // Only the two notifications that were sent appear, each with its appended values: 7
            // and 2 for the routers, 8 and True for the subnet views.
            Assert.Equal(new[] { "routers stopped 7 2", "subnet views stopped 8 True" }, client.Calls);
        }
    }
}
