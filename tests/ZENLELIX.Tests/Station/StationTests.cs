/*
 * Runs StationDevice operations against the server process of the StandIn collection: clock check
 * and set, manual poll, connect and disconnect, program statistics, variable set and get, device
 * settings, and collect areas. The class derives from StationClient, whose Station, Answer and
 * Errors members the tests use. Answer is given a subscription and a command and yields the event
 * arguments the tests check. Each step either waits for one such reply through Answer or polls
 * station state with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.Clients.Station;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.DeviceStructs;
using ZENLELIX.Tools.Messaging;
using static ZENLELIX.Tests.StandInFixture;

namespace ZENLELIX.Tests.Stations
{
    [Collection("StandIn")]
    public class StationTests : StationClient
    {
        [Fact]
        public void ClockSet_CorrectsTheOffsetThatACheckReports()
        {
            StationDevice station = Station("CR800_1");
            // Taken before the check, so the reported serverTime may be up to 5 seconds later but
            // never earlier.
            long serverSeconds = Conversion.DateTimeToSecondsSinceJan1990(DateTime.Now);

            ClockEventArgs check = Answer<ClockEventArgs>(h => station.OnClockCheck += h, station.CheckClock);
            Assert.Equal(ClockCheckResponse.WasChecked, check.response);
            // The logger's clock starts off. The set must correct that same timeDiff, and the next
            // check then reports 0.
            Assert.NotEqual(0, check.timeDiff);
            Assert.InRange(check.serverTime - serverSeconds, 0, 5);

            ClockEventArgs set = Answer<ClockEventArgs>(h => station.OnClockSet += h, () => station.ClockSetCmd(station.GetTransNum()));
            Assert.Equal(ClockCheckResponse.WasSet, set.response);
            Assert.Equal(check.timeDiff, set.timeDiff);
            Assert.InRange(set.loggerTime - check.loggerTime, 0, 5);

            ClockEventArgs after = Answer<ClockEventArgs>(h => station.OnClockCheck += h, station.CheckClock);
            Assert.Equal(0, after.timeDiff);
            // After the set, the logger's time is within 5 seconds after the server time of the
            // first check.
            Assert.InRange(after.loggerTime - check.serverTime, 0, 5);

            // A ping (a clock check while pinging) ends without an OnDeviceConnected handler too.
            station.IsPinging = true;
            station.CheckClock();
            // IsPinging is cleared once the ping's check completes, and a normal check afterwards
            // still answers.
            WaitFor(() => !station.IsPinging);
            Assert.Equal(ClockCheckResponse.WasChecked, Answer<ClockEventArgs>(h => station.OnClockCheck += h, station.CheckClock).response);
        }

        [Fact]
        public void ManualPoll_ReportsStatusAndCompletion_AndConnectHoldsTheStation()
        {
            StationDevice station = Station("CR1000_1");
            DeviceManualPollStatusArgs status = null;
            // status keeps the last status event. It must already be set when completion arrives,
            // and its count must match the final one.
            station.OnManualPollStatus += (sender, e) => status = e;
            DeviceManualPollAckArgs done = Answer<DeviceManualPollAckArgs>(h => station.OnManualPollComplete += h, station.ManualPoll);
            Assert.Equal(1u, done.response);
            Assert.True(done.valuesStored > 0);
            Assert.Equal(done.valuesExpected, done.valuesStored);
            Assert.Equal(done.valuesStored, status.valuesStored);

            // The same transaction number starts and stops the resource, so it is stored first.
            // After the disconnect the station has reset it to 0.
            station.ConnectTransNum = station.GetTransNum();
            DeviceConnectedEventArgs connected = Answer<DeviceConnectedEventArgs>(h => station.OnDeviceConnected += h,
                () => station.ManageCommResourceStartCmd(station.ConnectTransNum, 1));
            Assert.Equal(ClockCheckResponse.WasChecked, connected.devConnResponse);
            DeviceDisconnectedEventArgs disconnected = Answer<DeviceDisconnectedEventArgs>(h => station.OnDeviceDisconnected += h,
                () => station.ManageCommResourceStopCmd(station.ConnectTransNum));
            Assert.Equal(DeviceManageCommStoppedResponse.ClientStopped, disconnected.devComResponse);
            Assert.Equal(0u, station.ConnectTransNum);
        }

        [Fact]
        public void ProgramStatistics_DescribeTheRunningProgram()
        {
            StationDevice station = Station("CR1000_1");
            DeviceGetProgramStatisticsAckArgs statistics = Answer<DeviceGetProgramStatisticsAckArgs>(h => station.OnProgramStatistics += h,
                () => station.GetProgramStatistics(false));
            Assert.Equal((uint)ProgramStatisticsResponse.Success, statistics.outcome);
            Assert.Equal("CPU:CR1000_1.CR1", statistics.programName);
            Assert.Equal("Compiled in SequentialMode.", statistics.compileResult);
            Assert.Equal("CR1000_1", statistics.stationName);
            Assert.InRange(statistics.compileTime, DateTime.Now.AddHours(-1), DateTime.Now);
        }

        [Fact]
        public void SetVariable_IsReadBack_AndAnotherTypeOrAnUnknownColumnIsRefused()
        {
            StationDevice station = Station("CR1000_1");
            // set and get each wait for the matching acknowledgement and return its result.
            Func<Action, SetVariableResponse> set = command => Answer<SetVariableEventArgs>(h => station.OnSetVariableAck += h, command).response;
            Func<string, GetVariableEventArgs> get = column => Answer<GetVariableEventArgs>(h => station.OnGetVariableAck += h,
                () => station.GetVariableCmd("Public", column));

            // 25.5 is exact as a float, so the value read back compares equal.
            Assert.Equal(SetVariableResponse.VariableWasSet, set(() => station.SetVariableCmd("Public", "SetPoint", 25.5f)));
            GetVariableEventArgs setPoint = get("SetPoint");
            Assert.Equal(GetVariableOutcome.VariableGotten, setPoint.outcome);
            Assert.Equal(ZenlelixType.Ieee4, setPoint.dataType);
            Assert.Equal(new object[] { 25.5f }, setPoint.values);
            Assert.Equal(SetVariableResponse.VariableWasSet, set(() => station.SetVariableCmd("Public", "Count", 42)));
            Assert.Equal(new object[] { 42 }, get("Count").values);

            // A bool for a float column is refused, and the earlier value stays, as the next get
            // shows.
            Assert.Equal(SetVariableResponse.DataTypeCannotBeTranslated, set(() => station.SetVariableCmd("Public", "SetPoint", true)));
            Assert.Equal(new object[] { 25.5f }, get("SetPoint").values);
            Assert.Equal(SetVariableResponse.InvalidColumnName, set(() => station.SetVariableCmd("Public", "NoSuchColumn", 1)));
            Assert.Equal(SetVariableResponse.InvalidTableName, set(() => station.SetVariableCmd("NoSuchTable", "Count", 1)));
            // A get on an unknown column reports it through its outcome, not by failing.
            Assert.Equal(GetVariableOutcome.InvalidColumnName, get("NoSuchColumn").outcome);
        }

        [Fact]
        public void DeviceSettings_AreReadIntoSettings_AndAnAppliedChangeIsReadBack()
        {
            StationDevice station = Station("CR1000_1");
            // Enumeration fills SettingsDictionary as notifications arrive. UserDescription is the
            // key waited for, and the reads below assume the others are present by then.
            station.SettingsEnumerateStartCmd(station.GetTransNum(), false, false);
            WaitFor(() => station.MySettings.SettingsDictionary.ContainsKey(LoggerNetDeviceSettings.UserDescription));
            var clock = (ClkChkSched)station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.ClkChkSched];
            Assert.Equal("CPU:CR1000_1.CR1", station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.CurrentProgramName]);
            Assert.Equal((ushort)2, station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.PakbusNodeIdentifier]);

            // Three settings are queued together and sent by one ApplyNewSettings.
            clock.clkChkOn = true;
            clock.clkMaxDev = 2000;
            station.MySettings.AddNewSetting(LoggerNetDeviceSettings.ClkChkSched, clock);
            station.MySettings.AddNewSetting(LoggerNetDeviceSettings.UserDescription, "Roof station");
            station.MySettings.AddNewSetting(LoggerNetDeviceSettings.TzDiff, -3600);
            station.MySettings.ApplyNewSettings();

            // The new values come back from the server. UserDescription is waited for, and the
            // other two are checked after it.
            WaitFor(() => "Roof station".Equals(station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.UserDescription]));
            Assert.Equal(clock, station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.ClkChkSched]);
            Assert.Equal(-3600, station.MySettings.SettingsDictionary[LoggerNetDeviceSettings.TzDiff]);
        }

        [Fact]
        public void CollectAreas_AreEnumeratedSetResetClonedAndDeleted()
        {
            StationDevice station = Station("CR1000_1");
            station.EnumerateCollectAreas();
            // CR1000_1 has two areas, and Data is bound to its table definition.
            WaitFor(() => station.CollectAreas.Count == 2);
            CollectArea data = station.CollectAreas["Data"];
            Assert.Equal(CollectAreaPersistance.TableDefBound, data.persistance);

            // Area settings are enumerated per area, into that area's own collectAreaSettings.
            station.enumerateCollectAreaSettings("Data");
            WaitFor(() => data.collectAreaSettings.SettingsDictionary.Count > 0);
            var settings = data.collectAreaSettings;
            Assert.Equal(new List<string> { "Data" }, settings.SettingsDictionary[LoggerNetCollectAreaSettings.TablesWritten]);
            // Kept to check that a reset restores it.
            string fileName = (string)settings.SettingsDictionary[LoggerNetCollectAreaSettings.DataFileOutputName];

            // A setting the area does not keep is refused and reported; the other one is kept.
            settings.AddNewSetting(LoggerNetCollectAreaSettings.DataFileOutputName, "changed.dat");
            settings.AddNewSetting(LoggerNetCollectAreaSettings.FsArea, 1u);
            // Once OnCollectAreaSettingsSet has come, the refusal is already in Errors.
            Answer<CollectAreaEventArgs>(h => station.OnCollectAreaSettingsSet += h, settings.ApplyNewSettings);
            // The error text names the setting and its result code.
            Assert.Contains(Errors, e => e.Contains("Setting:FsArea resultCode:2"));
            WaitFor(() => "changed.dat".Equals(settings.SettingsDictionary[LoggerNetCollectAreaSettings.DataFileOutputName]));
            Assert.Equal(1u, Answer<CollectAreaResetEventArgs>(h => station.OnAreaReset += h, () => station.ResetCollectArea("Data")).outcome);
            // After the reset, the output file name returns to the value read before the change.
            WaitFor(() => fileName.Equals(settings.SettingsDictionary[LoggerNetCollectAreaSettings.DataFileOutputName]));

            // A clone is linked to its area; deleting it, here or on the server, unlinks it again.
            CollectArea clone = Answer<CollectAreaEventArgs>(h => station.OnAreaCloned += h, () => station.cloneCollectArea("Data")).area;
            // parentArea is the very same CollectArea object, not a copy.
            Assert.Same(data, clone.parentArea);
            Assert.True(data.IsCloned());
            // Deleting clones here updates the station at once, so no wait follows.
            station.deleteClonedCollectAreas();
            Assert.False(data.IsCloned());
            Assert.False(station.CollectAreas.ContainsKey(clone.areaName));

            clone = Answer<CollectAreaEventArgs>(h => station.OnAreaCloned += h, () => station.cloneCollectArea("Data")).area;
            Answer<CollectAreaEventArgs>(h => station.OnAreaDeleted += h, () => station.DeleteCollectArea(clone.areaName));
            // A server-side delete is only reflected after the reply is read, hence the wait.
            WaitFor(() => !data.IsCloned() && station.CollectAreas.Count == 2);

            station.StopEnumeratingCollectAreas();
            // Stopping enumeration empties CollectAreas.
            WaitFor(() => station.CollectAreas.Count == 0);

            // A reset acknowledgement that comes after its area is gone is dropped.
            var ack = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaResetAck);
            ack.AppendUInt4(station.GetTransNum());
            ack.AppendUInt4(1);
            // Passed through GetSendableMessage so it is read as a received message. HandleMessage
            // still returns true with no area left to reset.
            Assert.True(station.HandleMessage(new ZenlelixMsg(ack.GetSendableMessage())));
        }
    }
}
