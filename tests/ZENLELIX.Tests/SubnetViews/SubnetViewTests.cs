/*
 * Drives a subnet-view client against the server and also checks a local enumeration model. Each
 * event handler only drops its payload into a BlockingCollection, and Next takes items off with a
 * timeout, so events raised on other threads reach the test thread in order for each kind of
 * event. The first two tests connect over TCP and step through the server's replies. The third
 * builds enumeration messages itself and edits the model without a server. The caller's
 * SynchronizationContext is swapped for each test and always put back in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.SubnetViews;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.SubnetViews
{
    /// <summary>
    /// xUnit never runs tests that share a collection name in parallel, so these tests do not
    /// interleave requests to the same server.
    /// </summary>
    [Collection("StandIn")]
    public class SubnetViewTests
    {
        /// <summary>
        /// Waits up to StandInFixture.Timeout for the next item and fails the test with a message,
        /// instead of blocking forever when the server sends nothing.
        /// </summary>
        static T Next<T>(BlockingCollection<T> queue)
        {
            T item;
            Assert.True(queue.TryTake(out item, StandInFixture.Timeout), "Timed out waiting for the server.");
            return item;
        }

        /// <summary>
        /// A caller with a SynchronizationContext (as a GUI has) lists, adds, monitors, maps,
        /// changes and removes a view, and is refused the removal of an unknown view.
        /// </summary>
        [Fact]
        public void SubnetView_IsAddedListedMonitoredMappedChangedAndRemoved()
        {
            SynchronizationContext callersContext = SynchronizationContext.Current;
            // A plain SynchronizationContext posts callbacks to the thread pool, so the client
            // sees a context, as it would under a GUI, while the handlers still run without a
            // message loop.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var client = new SubnetViewClient(new LoggerNetBase());
            try
            {
                // There is one queue per kind of event. Stops from all three listeners share one
                // queue as "kind code reason" text, so they can be compared as strings.
                var lists = new BlockingCollection<SubnetEnumeration>();
                var xml = new BlockingCollection<string>();
                var maps = new BlockingCollection<Subnet>();
                var stops = new BlockingCollection<string>();
                var removed = new BlockingCollection<uint>();
                client.OnEnumeratorStarted += (sender, e) => lists.Add(e.theSubEnum);
                client.OnMonitorStarted += (sender, e) => xml.Add(e.theXML);
                client.OnMapperStarted += (sender, e) => maps.Add(e.theSubnet);
                client.OnEnumeratorStopped += (sender, e) => stops.Add("enumerator " + e.code + " " + e.reason);
                client.OnMonitorStopped += (sender, e) => stops.Add("monitor " + e.code + " " + e.reason);
                client.OnMapperStopped += (sender, e) => stops.Add("mapper " + e.code + " " + e.reason);
                client.OnSubnetRemoved += (sender, e) => removed.Add(e.responseCode);
                client.ConnectToServerViaTCP();

                // The first enumeration is the initial listing, which carries the same trigger as
                // an addition.
                client.StartSubnetEnumerator();
                Assert.Equal((uint)SubnetEnumTriggerType.SubnetAddedOrInitialListing, Next(lists).Trigger);

                // Adding a view makes the enumerator send a fresh listing; the new view is its
                // last entry, and its ID is kept for every later call.
                client.AddSubnet("<view name=\"North\"><device name=\"PBRouter_1\"/></view>");
                SubnetEnumeration list = Next(lists);
                Assert.Equal((uint)SubnetEnumTriggerType.SubnetAddedOrInitialListing, list.Trigger);
                Assert.Equal("North", list.ViewNames.Last());
                uint id = list.ViewIDs.Last();

                client.StartSubnetMonitor(id);
                // The monitor returns the XML as the server serializes it, with a space before the
                // self-closing slash, so the expected text differs from what was sent.
                Assert.Equal("<view name=\"North\"><device name=\"PBRouter_1\" /></view>", Next(xml));
                client.StartSubnetMapper(id, 0);
                // The map puts the router at level 0 and the device behind it at level 1, and the
                // router keeps its device type.
                Subnet map = Next(maps);
                Assert.True(map.Map);
                Assert.Equal(new[] { "PBRouter_1 0", "CR800_1 1" }, map.Devices.Select(d => d.Name + " " + d.Level));
                Assert.Equal((uint)LgrNetDeviceType.pbRouter, map.Devices[0].Type);

                // One modification reaches all three listeners: the enumerator reports a rename,
                // the monitor sends the new XML, and the mapper sends a map with only the new
                // device. ViewIDs and ViewNames are parallel arrays, so the name is found at the
                // ID's index.
                client.ModifySubnet(id, "<view name=\"South\"><device name=\"CR1000_1\"/></view>");
                list = Next(lists);
                Assert.Equal((uint)SubnetEnumTriggerType.SubnetRenamedOrHasFocus, list.Trigger);
                Assert.Equal("South", list.ViewNames[Array.IndexOf(list.ViewIDs, id)]);
                Assert.Contains("South", Next(xml));
                Assert.Equal("CR1000_1", Next(maps).Devices.Single().Name);

                // An ID 1000 past the new one is treated as unused, so the server answers
                // UnknownDevice.
                client.RemoveSubnet(id + 1000);
                Assert.Equal((uint)LoggerNetResponse.UnknownDevice, Next(removed));

                // A real removal succeeds, the enumerator drops the ID with a SubnetDeleted
                // trigger, and the mapper and monitor of that view both stop with code 3.
                client.RemoveSubnet(id);
                Assert.Equal((uint)LoggerNetResponse.TransactionSucceeded, Next(removed));
                list = Next(lists);
                Assert.Equal((uint)SubnetEnumTriggerType.SubnetDeleted, list.Trigger);
                Assert.DoesNotContain(id, list.ViewIDs);
                // The two stops may arrive in either order, so they are sorted before comparing;
                // mapper sorts before monitor.
                Assert.Equal(new[] { "mapper 3 Specified Subnet/View has been deleted (EnumerateViewMapStart/959)", "monitor 3 Monitored Subnet was deleted" },
                    new[] { Next(stops), Next(stops) }.OrderBy(s => s));

                client.StopSubnetEnumerator();
                // Stopping the enumerator yields code 2. The other two listeners stopped earlier,
                // so no listening flag is left set.
                Assert.Equal("enumerator 2 Client-requested Stop", Next(stops));
                Assert.False(client.EnumeratorListening || client.MonitorListening || client.MapperListening);
            }
            finally
            {
                // Disposing the base closes the connection even when an assertion failed, and
                // restoring the context keeps later tests on this thread unaffected.
                client.myLNBase.Dispose();
                SynchronizationContext.SetSynchronizationContext(callersContext);
            }
        }

        /// <summary>
        /// A caller without a SynchronizationContext (as a console has) gets the events on the
        /// thread that receives the server's messages.
        /// </summary>
        [Fact]
        public void SubnetViewEvents_ReachAConsoleCaller()
        {
            SynchronizationContext callersContext = SynchronizationContext.Current;
            // With no context set, the handlers run on the receiving thread; the queues still hand
            // their payloads over to the test thread.
            SynchronizationContext.SetSynchronizationContext(null);
            var client = new SubnetViewClient(new LoggerNetBase());
            try
            {
                var lists = new BlockingCollection<SubnetEnumeration>();
                var stops = new BlockingCollection<uint>();
                client.OnEnumeratorStarted += (sender, e) => lists.Add(e.theSubEnum);
                client.OnEnumeratorStopped += (sender, e) => stops.Add(e.code);
                client.ConnectToServerViaTCP();
                client.StartSubnetEnumerator();
                Assert.Equal((uint)SubnetEnumTriggerType.SubnetAddedOrInitialListing, Next(lists).Trigger);
                client.StopSubnetEnumerator();
                Assert.Equal(2u, Next(stops));
            }
            finally
            {
                client.myLNBase.Dispose();
                SynchronizationContext.SetSynchronizationContext(callersContext);
            }
        }

        /// <summary>
        /// Builds an enumeration notification in the server's layout: transaction ID, trigger, view
        /// count, then an ID and a name for each view. The views arguments alternate boxed ints and
        /// names, so Enumeration(7, 4, "North") yields one view. The (uint)(int) cast unboxes as
        /// int first, because a boxed int cannot be unboxed straight to uint. Passing the message
        /// through GetSendableMessage lets SubnetEnumeration parse it as it would a received one.
        /// </summary>
        static SubnetEnumeration Enumeration(uint transId, params object[] views)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetServerMessages.EnumerateSubnetViewsNotification);
            msg.AppendUInt4(transId);
            msg.AppendUInt4((uint)SubnetEnumTriggerType.SubnetAddedOrInitialListing);
            msg.AppendUInt4((uint)views.Length / 2);
            for (int i = 0; i < views.Length; i += 2)
            {
                msg.AppendUInt4((uint)(int)views[i]);
                msg.AppendUnicodeString((string)views[i + 1]);
            }
            return new SubnetEnumeration(new MsgTransEventArgs(new ZenlelixMsg(msg.GetSendableMessage()), transId));
        }

        /// <summary>
        /// Add, remove and rename change the enumeration only under its own transaction, and keep
        /// IDs, names and the count together.
        /// </summary>
        [Fact]
        public void SubnetEnumeration_AddRemoveRename_KeepIdsNamesAndCountTogether()
        {
            // Transaction 7 owns this enumeration; IDs 4, 7 and 9 come back in the order sent,
            // parallel to their names.
            SubnetEnumeration views = Enumeration(7, 4, "North", 7, "South", 9, "West");
            Assert.Equal(new uint[] { 4, 7, 9 }, views.ViewIDs);
            Assert.Equal(new[] { "North", "South", "West" }, views.ViewNames);

            // These three edits carry transaction 8, so none of them changes the enumeration.
            views.AddSubnet(8, 12, "Other");
            views.RemoveSubnet(8, 4);
            views.RenameSubnet(8, 9, "Other");
            Assert.Equal(3u, views.Count);
            Assert.Equal(new[] { "North", "South", "West" }, views.ViewNames);

            // Under transaction 7 the same kinds of edit apply: 12 is appended, 7 is dropped from
            // both arrays and 9 is renamed in place. That leaves IDs 4, 9, 12 and a count that is
            // still 3. LatestResult ends with one tab-indented line per view, in that order.
            views.AddSubnet(7, 12, "East");
            views.RemoveSubnet(7, 7);
            views.RenameSubnet(7, 9, "Far West");
            Assert.Equal(3u, views.Count);
            Assert.Equal(new uint[] { 4, 9, 12 }, views.ViewIDs);
            Assert.Equal(new[] { "North", "Far West", "East" }, views.ViewNames);
            Assert.EndsWith("\r\n\tSubnet/View ID : 4\tName : North\r\n\tSubnet/View ID : 9\tName : Far West\r\n\tSubnet/View ID : 12\tName : East",
                views.LatestResult());

            views.RemoveSubnet(7, 12);
            Assert.Equal(new uint[] { 4, 9 }, views.ViewIDs);
            Assert.Equal(2u, views.Count);

            // A view the enumeration does not list, or an empty one, is left as it is.
            views.RemoveSubnet(7, 12);
            Assert.Equal(new uint[] { 4, 9 }, views.ViewIDs);
            Assert.Equal(2u, views.Count);
            SubnetEnumeration none = Enumeration(7);
            none.RemoveSubnet(7, 4);
            Assert.Empty(none.ViewIDs);
            Assert.Equal(0u, none.Count);
        }
    }
}
