/*
 * Exercises the log monitor clients against the server of the StandIn collection. Each test starts
 * a transaction, communications or low-level log, waits for the matching records through blocking
 * queues that event handlers fill, then stops the log and checks that nothing more arrives.
 * AsCaller builds and connects a LogMonClient under a chosen SynchronizationContext, runs the test
 * body, and always disposes the client's base and restores the context. RecordsUntil keeps taking
 * record events until a matching line appears, checking counts and time stamps along the way. The
 * last test builds a notification by hand and passes it straight to HandleMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.LogMonitor;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.LogMonitor
{
    [Collection("StandIn")]
    public class LogMonitorTests
    {
        /// <summary>
        /// The handlers that AsCaller attaches fill this queue; xUnit creates a new instance for
        /// each test, so records never carry over between tests.
        /// </summary>
        readonly BlockingCollection<LogRecordsEventArgs> records = new BlockingCollection<LogRecordsEventArgs>();

        /// <summary>
        /// Runs the job as a caller with a SynchronizationContext (as a GUI has), or without one (as
        /// a console has), that builds and connects a monitor collecting the records it raises.
        /// </summary>
        void AsCaller(Action<LogMonClient> job, bool console = false)
        {
            // The caller's context is saved so that finally can put it back; otherwise a later
            // test on this thread would run under the context set here.
            SynchronizationContext callersContext = SynchronizationContext.Current;
            // A plain SynchronizationContext gives the caller a context, as a GUI thread has one;
            // null leaves none, as in a console.
            SynchronizationContext.SetSynchronizationContext(console ? null : new SynchronizationContext());
            var monitor = new LogMonClient(new LoggerNetBase());
            try
            {
                // The handler is attached before any log is started, so no raised record can be
                // missed.
                monitor.OnTranLogRecords += (sender, e) => records.Add(e);
                monitor.ConnectToServerViaTCP();
                job(monitor);
            }
            finally
            {
                // The monitor's base is disposed in finally, so a failed assertion still releases
                // it before the caller's context is restored.
                monitor.myLNBase.Dispose();
                SynchronizationContext.SetSynchronizationContext(callersContext);
            }
        }

        /// <summary>
        /// Waits up to StandInFixture.Timeout for one item and fails the test with a timeout
        /// message, so it never blocks forever.
        /// </summary>
        static T Next<T>(BlockingCollection<T> queue)
        {
            T item;
            Assert.True(queue.TryTake(out item, StandInFixture.Timeout), "Timed out waiting for the server.");
            return item;
        }

        /// <summary>
        /// Takes records until one matches; the records up to it are returned.
        /// </summary>
        string[] RecordsUntil(Func<string, bool> match)
        {
            var seen = new System.Collections.Generic.List<string>();
            // The match is tested against all lines gathered so far, so it may come anywhere in a
            // batch; for example, a batch of three lines whose second line matches ends the loop
            // and all three lines are returned.
            while (!seen.Any(match))
            {
                LogRecordsEventArgs e = Next(records);
                // Each event's declared count must equal the number of lines it carries.
                Assert.Equal(e.NumRecords, (uint)e.LogRecords.Length);
                // Every stamp must lie within one minute of the local clock, so records must be
                // stamped in current local time.
                Assert.All(e.LogStamps, stamp => Assert.True(Math.Abs((DateTime.Now - stamp).TotalMinutes) < 1));
                seen.AddRange(e.LogRecords);
            }
            return seen.ToArray();
        }

        static NetworkMapClient ConnectedMapClient()
        {
            var client = new NetworkMapClient(new LoggerNetBase());
            client.ConnectToServer();
            // The client is ready once its device relation map arrives; the result of SpinUntil is
            // ignored, so a timeout here does not fail the test by itself.
            SpinWait.SpinUntil(() => client.MyDeviceRelationMap != null, StandInFixture.Timeout);
            return client;
        }

        [Fact]
        public void TransactionLogMonitor_SendsRecentRecordsThenNewOnes_UntilStopped() => AsCaller(monitor =>
        {
            // The log-on line of this account was written before the monitor started, so finding
            // it among the first records shows that recent history is sent before new records.
            monitor.StartTransLogMonitor(10);
            Assert.Contains(StandInFixture.Account + " logged on", RecordsUntil(r => r.EndsWith("logged on")));

            using (NetworkMapClient client = ConnectedMapClient())
            {
                // Renaming a device through a second client writes a new transaction line, which
                // the running monitor must deliver.
                Assert.True(client.RenameDevice("CR10X_1", "CR10X_Log"));
                RecordsUntil(r => r == "device CR10X_1 renamed to CR10X_Log");

                // After the stop, a short pause lets records already in flight arrive, and the
                // queue is then drained, so only records raised after the stop remain to be seen.
                monitor.StopTransLogMonitor();
                Thread.Sleep(300);
                while (records.TryTake(out _))
                {
                }
                // Renaming back would log another line, so an empty queue after the wait shows
                // that the stopped monitor raises nothing; the rename also restores the device
                // name that other tests use.
                Assert.True(client.RenameDevice("CR10X_Log", "CR10X_1"));
                Thread.Sleep(500);
                Assert.Empty(records);
                client.MyLoggerNetBase.Dispose();
            }
        });

        [Fact]
        public void TransactionLogMonitor_OfAConsoleCaller_SendsTheRecords() => AsCaller(monitor =>
        {
            // This is the same check as the first test but with no SynchronizationContext, so
            // records must still be raised when there is no context to post them to.
            monitor.StartTransLogMonitor(10);
            Assert.Contains(StandInFixture.Account + " logged on", RecordsUntil(r => r.EndsWith("logged on")));
            monitor.StopTransLogMonitor();
        }, true);

        [Fact]
        public void CommLogMonitor_SendsTheDeviceTraffic() => AsCaller(monitor =>
        {
            using (NetworkMapClient client = ConnectedMapClient())
            {
                // The session-opened line for CR800_1 must arrive even though the map client
                // connected before the monitor started.
                monitor.StartCommLogMonitor(100);
                RecordsUntil(r => r == "CR800_1: device session opened");

                // A terminal emulation command sent to the device must appear as communications
                // traffic that names the device and the command.
                client.DeviceList.GetDevice("CR800_1").TerminalEmulationStartCmd(client.GetTransNum(), 9600);
                RecordsUntil(r => r == "CR800_1: TerminalEmulationStartCmd");
                monitor.StopCommLogMonitor();
                client.MyLoggerNetBase.Dispose();
            }
        });

        [Fact]
        public void BothLogMonitors_TellTheirRecordsApart() => AsCaller(monitor =>
        {
            using (NetworkMapClient client = ConnectedMapClient())
            {
                monitor.StartTransLogMonitor(10);
                monitor.StartCommLogMonitor(100);
                var seen = new System.Collections.Generic.HashSet<LogType>();
                while (seen.Count < 2)
                {
                    LogRecordsEventArgs e = Next(records);
                    // Communications lines carry a "device: " prefix and transaction lines do not,
                    // so each event's LogType must agree with the form of all its lines; the loop
                    // ends once both types have been seen.
                    Assert.All(e.LogRecords, r => Assert.Equal(r.Contains(": ") ? LogType.CommunicationsLog : LogType.TransactionLog, e.LogType));
                    seen.Add(e.LogType);
                }
                monitor.StopTransLogMonitor();
                monitor.StopCommLogMonitor();
                client.MyLoggerNetBase.Dispose();
            }
        });

        [Fact]
        public void LowLevelLogMonitor_SendsTheMessagesOfTheDevice()
        {
            using (NetworkMapClient client = ConnectedMapClient())
            {
                // The low-level monitor is bound to a single device and raises the raw messages
                // exchanged for it.
                NetMapDevice device = client.DeviceList.GetDevice("PakBusPort_1");
                var lowLevel = new LowLevelMonClient(device);
                var received = new BlockingCollection<LowLevelRecordsEventArgs>();
                lowLevel.OnLowLevelRecords += (sender, e) => received.Add(e);

                uint transNum = client.GetTransNum();
                device.TerminalEmulationStartCmd(transNum, 9600);
                device.TerminalEmulationSendCmd(transNum, "AT\r");
                // The monitor is started after two commands were already sent, so its first event
                // must hold exactly those two messages, both marked as incoming at the server, in
                // the order they were sent.
                lowLevel.StartLowLevelLogMonitor(2);
                LowLevelRecordsEventArgs first = Next(received);
                Assert.Equal(2u, first.NumRecords);
                Assert.Equal(new[] { true, true }, first.ServerIncoming);
                // The body of the send command decodes as the transaction number and then the
                // text, and its session ID is the device's session.
                var sent = new ZenlelixMsg(first.LogBytes[1]);
                Assert.Equal((uint)LoggerNetDeviceMessages.TerminalEmulationStartCmd, new ZenlelixMsg(first.LogBytes[0]).MessageType);
                Assert.Equal((uint)LoggerNetDeviceMessages.TerminalEmulationSendCmd, sent.MessageType);
                Assert.Equal(device.SessionNumber, sent.SessionID);
                Assert.Equal(transNum, sent.ReadUInt31());
                Assert.Equal("AT\r", sent.ReadAsciiString());

                // A stop command sent while the monitor runs arrives as an event holding a single
                // message.
                device.TerminalEmulationStopCmd(transNum);
                LowLevelRecordsEventArgs next = Next(received);
                Assert.Equal((uint)LoggerNetDeviceMessages.TerminalEmulationStopCmd, new ZenlelixMsg(next.LogBytes.Single()).MessageType);

                // After the stop and a pause for messages already queued, a further stop command
                // must raise nothing within half a second.
                lowLevel.StopLowLevelLogMonitor();
                Thread.Sleep(200);
                device.TerminalEmulationStopCmd(transNum);
                Thread.Sleep(500);
                Assert.Empty(received);
                client.MyLoggerNetBase.Dispose();
            }
        }

        /// <summary>
        /// A notification handled on the thread that built the monitor is raised at once; each
        /// record is a time stamp and a text, after the transaction, a flag and the count.
        /// </summary>
        [Fact]
        public void NotificationOnTheCallersThread_IsDecodedAndRaisedDirectly()
        {
            // No context is set and the message is handled on this thread, so the event is raised
            // before HandleMessage returns, and the queue is read without waiting.
            var monitor = new LogMonClient(new LoggerNetBase());
            monitor.OnTranLogRecords += (sender, e) => records.Add(e);
            monitor.ConnectToServerViaTCP();
            var stamp = new DateTime(2024, 5, 6, 7, 8, 9);
            var msg = new ZenlelixMsg((uint)LoggerNetServerMessages.LogAdviseNotification);
            // The notification carries a transaction number from the monitor's base, then a flag,
            // then a record count of 2 that matches the two records appended below.
            msg.AppendUInt4(monitor.myLNBase.GetTransNum());
            msg.AppendBool(true);
            msg.AppendUInt4(2);
            // An empty text is included to check that a zero-length record survives the round
            // trip.
            foreach (string text in new[] { "first", "" })
            {
                // Stamps are written as Int8 nanosecond counts by the Conversion helper, so
                // decoding must give back the same DateTime for both records.
                msg.AppendInt8(Conversion.DateTimeToNanoSecondsSinceJan1990(stamp));
                msg.AppendAsciiString(text);
            }
            // Rebuilding the message from GetSendableMessage's bytes makes the body be read from
            // its wire form, as a received message would be.
            msg = new ZenlelixMsg(msg.GetSendableMessage());

            Assert.True(monitor.myLNBase.HandleMessage(msg));
            LogRecordsEventArgs e;
            Assert.True(records.TryTake(out e));
            Assert.Equal(2u, e.NumRecords);
            Assert.Equal(new[] { "first", "" }, e.LogRecords);
            Assert.Equal(new[] { stamp, stamp }, e.LogStamps);
            monitor.myLNBase.Dispose();
        }
    }
}
