/*
 * Runs NetworkMapClient against the server process that StandInFixture starts. Each test connects
 * a fresh client and waits for the device relation map. It then either sends add, rename, move and
 * delete commands, or calls the checks on NetMapDeviceList directly. Change is the sync point for
 * server round trips: it records NetworkMapVersion, requires the command to report it was sent,
 * and waits for a higher version. Refusals, whether from the client's own checks or from the
 * server, arrive through OnError and are gathered in errors. Calls to the list's own AddDevice are
 * asserted at once, without waiting for the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;
using static ZENLELIX.Tests.StandInFixture;

namespace ZENLELIX.Tests.NetworkMap
{
    /// <summary>
    /// Joining the StandIn collection means StandInFixture has started the process and set
    /// LNServerProperties.Default before the constructor connects. It also means xUnit runs these
    /// tests one after another, so they never share the server map at the same time.
    /// </summary>
    [Collection("StandIn")]
    public class NetworkMapTests : IDisposable
    {
        /// <summary>
        /// OnError codes in arrival order. The list is locked because the handler runs on the
        /// client's reader thread while the test reads it.
        /// </summary>
        readonly List<uint> errors = new List<uint>();
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own client and
        /// LoggerNetBase, and Dispose releases both.
        /// </summary>
        readonly NetworkMapClient client = new NetworkMapClient(new LoggerNetBase());

        public NetworkMapTests()
        {
            // Subscribed before ConnectToServer, so errors raised while connecting are collected
            // too.
            client.OnError += (sender, e) => { lock (errors) errors.Add(e.code); };
            client.ConnectToServer();
            // The server answers the map before the relations, so both have arrived then.
            WaitFor(() => client.MyDeviceRelationMap != null);
        }

        /// <summary>
        /// Runs after every test. Changes a test made on the server outlive the connection, which
        /// is why the tests that add devices through the server delete them again.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
            client.MyLoggerNetBase.Dispose();
        }

        /// <summary>
        /// Makes a change and waits until the network map the server sends after it is read.
        /// </summary>
        void Change(Func<bool> change)
        {
            // The version must be read before the command. Read afterwards, a map arriving in
            // between would already carry the higher version, and the wait would time out.
            uint version = client.NetworkMapVersion;
            // The command returns false when the client refuses it before sending. The test fails
            // here instead of waiting for a map that will never come.
            Assert.True(change());
            WaitFor(() => client.NetworkMapVersion > version);
        }

        NetMapDevice Device(string name)
        {
            // Returns null when no device has that name; the rename and delete assertions rely on
            // this.
            return client.DeviceList.GetDevice(name);
        }

        [Fact]
        public void AddRenameMoveDelete_AreMirroredInDeviceList_AndRefusalsReachOnError()
        {
            // The steps below assume the fixture's account logs in with Administrator access.
            Assert.Equal(SecurityIntAccessLevels.Administrator, client.AccessLevel);

            Change(() => client.AddDevice("Station_A", LoggerNetAnchorCode.AsLastChild, "PakBusPort_1", LgrNetDeviceType.CR1000));
            Assert.True(Device("Station_A").InServer);
            Assert.Equal("PakBusPort_1", Device("Station_A").ParentName);
            // The device must be listed exactly once after the server's map is read.
            Assert.Single(client.DeviceList, d => d.Name == "Station_A");

            Change(() => client.RenameDevice("Station_A", "Station_B"));
            Assert.NotNull(Device("Station_B"));
            Assert.Null(Device("Station_A"));

            // In batch mode the map keeps its version until the batch ends, so both changes go
            // with the version read before it.
            client.StartBatchMode();
            Change(() =>
            {
                // The && skips the add if the move is refused. StopBatchMode is called either way,
                // so the batch is never left open.
                bool sent = client.MoveBranch("Station_B", "PBRouter_1", LoggerNetAnchorCode.AsLastChild)
                    && client.AddDevice("Station_E", LoggerNetAnchorCode.AsLastChild, "ComPort_1", LgrNetDeviceType.CR10X);
                client.StopBatchMode();
                return sent;
            });
            // PakBusPort_1 is at level 0 and PBRouter_1 under it at level 1, so Station_B under
            // the router is at level 2.
            Assert.Equal(2u, Device("Station_B").Level);
            Assert.Same(Device("PBRouter_1"), client.DeviceList.GetDeviceParent(Device("Station_B")));
            Assert.Equal("ComPort_1", Device("Station_E").ParentName);

            client.StartBatchMode();
            Change(() =>
            {
                // Both branches are removed in one batch, again with StopBatchMode called whatever
                // the result.
                bool sent = client.DeleteBranch("Station_B") && client.DeleteBranch("Station_E");
                client.StopBatchMode();
                return sent;
            });
            Assert.Null(Device("Station_B"));
            Assert.Null(Device("Station_E"));

            // Both refusals come from the client's own checks. The colon makes the first name
            // invalid, and CR1000_1 takes no CR1000 child. Each call returns false and has already
            // raised OnError by the time it returns, so errors is checked without a wait.
            Assert.False(client.AddDevice("Bad:Name", LoggerNetAnchorCode.AsLastChild, "PakBusPort_1", LgrNetDeviceType.CR1000));
            Assert.False(client.AddDevice("Station_C", LoggerNetAnchorCode.AsLastChild, "CR1000_1", LgrNetDeviceType.CR1000));
            // The codes are in the same order as the two calls.
            Assert.Equal(new[] { (uint)LoggerNetResponse.DeviceNameInvalid, (uint)LoggerNetResponse.UnableToAttach }, errors);

            // A logger is allowed at the top by the client's rules but refused by the server.
            Assert.True(client.AddDevice("Station_D", LoggerNetAnchorCode.AsLastChild, "", LgrNetDeviceType.CR1000));
            // AddDevice returned true because the command was sent. The server's refusal arrives
            // later on the reader thread, hence the wait.
            WaitFor(() => errors.Count == 3);
            Assert.Equal((uint)LoggerNetResponse.UnableToAttach, errors[2]);
        }

        [Fact]
        public void CanAddDevice_FollowsTheRelationMapAndTheNameRules()
        {
            // Each CanAddDevice call takes anchor, anchor code, device type and name, and returns
            // a LoggerNetResponse.
            NetMapDeviceList list = client.DeviceList;
            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanAddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "Station_X"));
            // With AsSiblingAfter, the placement is judged under the anchor's parent,
            // PakBusPort_1, which accepts a CR6.
            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanAddDevice("CR1000_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.CR6, "Station_X"));
            // PakBusPort_1 already holds PBRouter_1, and the port's router slot takes only one.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanAddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.pbRouter, "Router_X"));
            // ComPort_1 does not take a CR1000.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanAddDevice("ComPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "Station_X"));
            // An unknown anchor gives UnableToAttach here. CanMoveBranch, by contrast, answers an
            // unknown target with UnknownDevice.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanAddDevice("NoSuchDevice", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "Station_X"));
            // Names are compared without regard to case. cr1000_1 clashes with CR1000_1 and is
            // refused as invalid, not as NameInUse.
            Assert.Equal(LoggerNetResponse.DeviceNameInvalid, list.CanAddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "cr1000_1"));
            Assert.Equal(LoggerNetResponse.DeviceNameInvalid, list.CanAddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "a|b"));
            // A number the relation map does not know as a type gives UnknownDeviceType.
            Assert.Equal(LoggerNetResponse.UnknownDeviceType, list.CanAddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, (LgrNetDeviceType)200, "Station_X"));
        }

        [Fact]
        public void CanRenameDeleteAndMove_CheckNamesAndPlaces()
        {
            NetMapDeviceList list = client.DeviceList;
            // Renames are checked by device ID, not by name.
            uint station = Device("CR1000_1").ID;
            // Changing only the case of a device's own name is allowed, since a device does not
            // clash with itself. Giving exactly the same name returns NothingToChange.
            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanRenameDevice(station, "cr1000_1"));
            Assert.Equal(LoggerNetResponse.NothingToChange, list.CanRenameDevice(station, "CR1000_1"));
            // Another device already uses CR800_1.
            Assert.Equal(LoggerNetResponse.NameInUse, list.CanRenameDevice(station, "CR800_1"));
            // COM3 is refused, as are nul and LPT1 further down, though COM0 passes. A leading
            // space makes a name invalid too.
            Assert.Equal(LoggerNetResponse.DeviceNameInvalid, list.CanRenameDevice(station, "COM3"));
            Assert.Equal(LoggerNetResponse.DeviceNameInvalid, list.CanRenameDevice(station, " Padded"));
            // 9999 is an ID no device in the map has.
            Assert.Equal(LoggerNetResponse.UnknownDevice, list.CanRenameDevice(9999, "Station_X"));

            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanDeleteBranch("PBRouter_1"));
            Assert.Equal(LoggerNetResponse.UnknownDevice, list.CanDeleteBranch("NoSuchDevice"));

            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanMoveBranch("CR800_1", "PakBusPort_1", LoggerNetAnchorCode.AsLastChild));
            // CR800_1 is a child of PBRouter_1, so this move would put the router inside its own
            // branch.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanMoveBranch("PBRouter_1", "CR800_1", LoggerNetAnchorCode.AsLastChild));
            // A router may sit under a router, but not beside a device inside its own branch.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanMoveBranch("PBRouter_1", "CR800_1", LoggerNetAnchorCode.AsSiblingAfter));
            // A PakBus port does not take the CR10X_1 branch.
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanMoveBranch("CR10X_1", "PakBusPort_1", LoggerNetAnchorCode.AsLastChild));
            // An unknown branch name gives DeviceNameInvalid, while an unknown target gives
            // UnknownDevice.
            Assert.Equal(LoggerNetResponse.DeviceNameInvalid, list.CanMoveBranch("NoSuchDevice", "PakBusPort_1", LoggerNetAnchorCode.AsLastChild));
            Assert.Equal(LoggerNetResponse.UnknownDevice, list.CanMoveBranch("CR800_1", "NoSuchDevice", LoggerNetAnchorCode.AsLastChild));

            // A slot counts only the children of the types it holds: a port with a logger still
            // takes a router. A branch moved among its siblings leaves its own place in the count,
            // and a second router still overfills the port's one-router slot.
            Change(() => client.AddDevice("PakBusPort_2", LoggerNetAnchorCode.AsLastChild, "", LgrNetDeviceType.PakBusPort));
            // Each add goes through Change, so the local list already holds the new devices when
            // the Can checks run on it.
            Change(() => client.AddDevice("Station_Y", LoggerNetAnchorCode.AsLastChild, "PakBusPort_2", LgrNetDeviceType.CR1000));
            Change(() => client.AddDevice("Router_Y", LoggerNetAnchorCode.AsLastChild, "PakBusPort_2", LgrNetDeviceType.pbRouter));
            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanMoveBranch("PBRouter_1", "CR1000_1", LoggerNetAnchorCode.AsSiblingBefore));
            Assert.Equal(LoggerNetResponse.TransactionSucceeded, list.CanMoveBranch("PBRouter_1", "PakBusPort_1", LoggerNetAnchorCode.AsLastChild));
            Assert.Equal(LoggerNetResponse.UnableToAttach, list.CanMoveBranch("Router_Y", "PakBusPort_1", LoggerNetAnchorCode.AsLastChild));
            // Deleting PakBusPort_2 undoes the three adds, so later tests start from the same map.
            Change(() => client.DeleteBranch("PakBusPort_2"));

            Assert.True(list.IsValidStationName("Station_1"));
            // COM0 is accepted although COM3 and LPT1 are not. The lowercase nul is refused as
            // well.
            Assert.True(list.IsValidStationName("COM0"));
            Assert.False(list.IsValidStationName("nul"));
            Assert.False(list.IsValidStationName("LPT1"));
            Assert.False(list.IsValidStationName("a?b"));
        }

        [Fact]
        public void DoParentCheck_RecordsThisDeviceAmongTheChildsParents()
        {
            // GetChildDeviceList returns the relation map's SupportedDevice entry for a type.
            SupportedDevice port = client.MyDeviceRelationMap.GetChildDeviceList(LgrNetDeviceType.PakBusPort);
            SupportedDevice logger = client.MyDeviceRelationMap.GetChildDeviceList(LgrNetDeviceType.CR1000);
            // Calling DoParentCheck on the port with the logger records PakBusPort in the logger's
            // Parents and leaves the port's Parents untouched.
            port.DoParentCheck(logger);
            Assert.Equal(new[] { LgrNetDeviceType.PakBusPort }, logger.Parents.ToArray());
            Assert.Empty(port.Parents);
        }

        [Fact]
        public void OnMapSettings_IsRaisedOnceAfterTheLastDevicesSettings()
        {
            // The handler runs on the reader thread, hence Interlocked here and WaitFor below.
            int raised = 0;
            client.DeviceList.OnMapSettings += (sender, e) => Interlocked.Increment(ref raised);
            // ToList takes a copy, so the loop is unaffected if the list changes while settings
            // are read.
            List<NetMapDevice> devices = client.DeviceList.ToList();
            foreach (NetMapDevice device in devices)
            {
                // Checked before every device, so the event must not fire while any device's
                // settings are still missing.
                Assert.Equal(0, raised);
                device.SettingsEnumerateStartCmd(device.GetTransNum(), false, false);
                // Each enumeration is waited out before the next starts. The event may only come
                // once the last device is UpToDate.
                WaitFor(() => device.UpToDate);
            }
            WaitFor(() => raised > 0);
            // After a short settle the count must still be one, so one event is raised, not one
            // per device.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void AddedDevice_GoesOnceAfterItsParentsBranch_AndSubTreesCopyTheBranch()
        {
            NetMapDeviceList list = client.DeviceList;
            NetMapDevice port = Device("PakBusPort_1");
            // The list is in depth-first order, so this is the index of the last device in
            // PakBusPort_1's branch.
            int branchEnd = list.IndexOfLastChild("PakBusPort_1");

            // The list's own AddDevice takes the anchor first, then type and name. The test checks
            // its result at once.
            list.AddDevice("PakBusPort_1", LoggerNetAnchorCode.AsLastChild, LgrNetDeviceType.CR1000, "Station_Local", 0);

            Assert.Single(list, d => d.Name == "Station_Local");
            // For example, with PakBusPort_1, CR1000_1, PBRouter_1 and CR800_1 at indexes 0 to 3,
            // branchEnd is 3 and Station_Local must land at 4, not somewhere inside the branch.
            NetMapDevice added = list[branchEnd + 1];
            Assert.Equal("Station_Local", added.Name);
            Assert.Equal(1u, added.Level);
            Assert.Same(port, list.GetDeviceParent(added.ID));

            // The client's GetSubTree, asked for the PakBusPort above CR800_1, returns that port's
            // whole branch in list order, including the device just added. The list's GetSubTree,
            // asked for the pbRouter type, stops at PBRouter_1 and returns only the router's
            // branch.
            Assert.Equal(new[] { "PakBusPort_1", "CR1000_1", "PBRouter_1", "CR800_1", "Station_Local" },
                client.GetSubTree(Device("CR800_1").ID, LgrNetDeviceType.PakBusPort).Select(d => d.Name));
            Assert.Equal(new[] { "PBRouter_1", "CR800_1" },
                list.GetSubTree(Device("CR800_1").ID, LgrNetDeviceType.pbRouter).Select(d => d.Name));
        }

        [Fact]
        public void AddedSiblings_JoinTheParentsChildList()
        {
            NetMapDeviceList list = client.DeviceList;
            list.AddDevice("CR1000_1", LoggerNetAnchorCode.AsSiblingBefore, LgrNetDeviceType.CR6, "Station_Before", 0);
            list.AddDevice("CR1000_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.CR6, "Station_After", 0);

            // ChildList keeps the order in which children were added, not their place around the
            // anchor. Both new siblings follow PBRouter_1, and CR1000_1 gets no children.
            Assert.Equal(new[] { "CR1000_1", "PBRouter_1", "Station_Before", "Station_After" },
                Device("PakBusPort_1").ChildList.Select(d => d.Name));
            Assert.Empty(Device("CR1000_1").ChildList);
        }

        [Fact]
        public void SiblingAddedAfter_GoesRightAfterTheAnchorsBranch()
        {
            NetMapDeviceList list = client.DeviceList;
            list.AddDevice("PBRouter_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.CR1000, "Station_1", 0);
            list.AddDevice("CR1000_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.CR6, "Station_2", 0);
            list.AddDevice("ComPort_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.ComPort, "ComPort_2", 0);
            list.AddDevice("CR10X_1", LoggerNetAnchorCode.AsSiblingAfter, LgrNetDeviceType.CR10, "CR10_1", 0);

            // Traced: Station_2 follows CR1000_1, which has no children. Station_1 follows
            // CR800_1, the end of PBRouter_1's branch. CR10_1 follows CR10X_1. ComPort_2 follows
            // ComPort_1's whole branch, at the very end.
            Assert.Equal(new[] { "PakBusPort_1", "CR1000_1", "Station_2", "PBRouter_1", "CR800_1", "Station_1", "ComPort_1", "CR10X_1", "CR10_1", "ComPort_2" },
                list.Select(d => d.Name));
        }
    }
}
