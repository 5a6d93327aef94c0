// Stand-in for the network server (see Program.cs): the stations (the loggers of its network map),
// answered on their device sessions. A station keeps its own clock (the computer's clock plus an
// offset, which a clock set clears), the device settings it keeps as encoded values, a collect area
// for each table, a "Public" table of variables that SetVariable and GetVariable write and read,
// and a "Data" table that makes a record every second of the station's clock. A Data record holds
// its record number, its time stamp and values made from the record number n: BattV = 12 + (n mod
// 10) / 10, Count = n, Flag = n is odd, Temp(i) = 20 + i + n mod 5 for i = 1..3, Label = "Rec" + n.
// Collect area commands answer 1 when done and 2 for an unknown area; a setting that is set answers
// 1, an unknown setting 2, a value of another form 3.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    class StationColumn
    {
        public string Name;
        public ZenlelixType Type;
        public string Units = "";
        public string Process = "Smp";
        public string Description = "";
        /// <summary>
        /// Array sizes; an Ascii column's only dimension is its length.
        /// </summary>
        public uint[] Dimensions = new uint[0];

        /// <summary>
        /// The number of values a record holds for the column.
        /// </summary>
        public uint ValueCount
        {
            get { return Type == ZenlelixType.Ascii || Dimensions.Length == 0 ? 1 : Dimensions.Aggregate(1u, (a, b) => a * b); }
        }
    }

    class StationRecord
    {
        public uint RecNum;
        public DateTime Stamp;
        public object[] Values;
    }

    class StationTable
    {
        public string Name;
        /// <summary>
        /// Nanoseconds between records; 0 for a table of variables, which holds one record.
        /// </summary>
        public long Interval;
        public uint Size = 1000;
        public List<StationColumn> Columns;
        public List<StationRecord> Records = new List<StationRecord>();
        /// <summary>
        /// The number of the last record a manual poll collected.
        /// </summary>
        public uint CollectedRecNum;

        public StationColumn Column(string name)
        {
            return Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A setting kept as its encoded value. Its form says what a value holds, a letter a field:
    /// b Bool, s UInt2, u UInt4, i Int4, l Int8, a ASCII string, w Unicode string, L a count of
    /// Unicode strings.
    /// </summary>
    class KeptSetting
    {
        public string Form;
        public byte[] Value;
        public byte[] Default;

        public static KeptSetting Make(string form, params object[] values)
        {
            var stream = new ZenlelixStream();
            for (int i = 0; i < form.Length; i++)
            {
                switch (form[i])
                {
                    case 'b': stream.AppendBool((bool)values[i]); break;
                    case 's': stream.AppendUInt2(Convert.ToUInt16(values[i])); break;
                    case 'u': stream.AppendUInt4(Convert.ToUInt32(values[i])); break;
                    case 'i': stream.AppendInt4(Convert.ToInt32(values[i])); break;
                    case 'l': stream.AppendInt8(Convert.ToInt64(values[i])); break;
                    case 'a': stream.AppendAsciiString((string)values[i]); break;
                    case 'w': stream.AppendUnicodeString((string)values[i]); break;
                    case 'L':
                        var list = (string[])values[i];
                        stream.AppendUInt31((uint)list.Length);
                        Array.ForEach(list, stream.AppendUnicodeString);
                        break;
                }
            }
            return new KeptSetting { Form = form, Value = stream.ToArray(), Default = stream.ToArray() };
        }

        /// <summary>
        /// Whether the bytes are exactly one value of the setting's form.
        /// </summary>
        public bool Fits(byte[] value)
        {
            var stream = new ZenlelixStream(value);
            try
            {
                foreach (char field in Form)
                {
                    switch (field)
                    {
                        case 'b': stream.ReadBool(); break;
                        case 's': stream.ReadUInt2(); break;
                        case 'u':
                        case 'i': stream.ReadUInt4(); break;
                        case 'l': stream.ReadInt8(); break;
                        case 'a': stream.ReadAsciiString(); break;
                        case 'w': stream.ReadUnicodeString(); break;
                        case 'L':
                            for (uint n = stream.ReadUInt31(); n > 0; n--)
                                stream.ReadUnicodeString();
                            break;
                    }
                }
                return stream.Position == stream.Length;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }
    }

    class StationArea
    {
        public string Name;
        public CollectAreaPersistance Persistance;
        public uint AreaType = 1;
        public SortedDictionary<uint, KeptSetting> Settings;
    }

    class Station
    {
        static readonly DateTime Epoch = new DateTime(1990, 1, 1);
        public static readonly DateTime Compiled = DateTime.Now;

        public readonly MapDevice Device;
        public TimeSpan Offset;
        public readonly List<StationTable> Tables;
        public readonly List<StationArea> Areas = new List<StationArea>();
        public readonly SortedDictionary<uint, KeptSetting> Settings;

        public Station(MapDevice device)
        {
            Device = device;
            // In this stub the station's clock is only the computer's clock plus an offset, which
            // starts at seven seconds behind for each unit of the device id (id 3 starts 21
            // seconds behind). It does not run apart from the computer's clock the way a logger's
            // own clock does. A clock set only clears the offset.
            Offset = TimeSpan.FromSeconds(-7 * (int)device.Id);
            Tables = new List<StationTable>
            {
                new StationTable
                {
                    Name = "Public",
                    Size = 1,
                    Columns = new List<StationColumn>
                    {
                        new StationColumn { Name = "BattV", Type = ZenlelixType.Ieee4, Units = "Volts" },
                        new StationColumn { Name = "SetPoint", Type = ZenlelixType.Ieee4, Units = "degC" },
                        new StationColumn { Name = "Enabled", Type = ZenlelixType.Bool },
                        new StationColumn { Name = "Count", Type = ZenlelixType.Int4 },
                    },
                    Records = { new StationRecord { RecNum = 1, Stamp = Now, Values = new object[] { 12.5f, 20f, true, 0 } } },
                },
                new StationTable
                {
                    Name = "Data",
                    Interval = 1000000000,
                    Columns = new List<StationColumn>
                    {
                        new StationColumn { Name = "BattV", Type = ZenlelixType.Ieee4, Units = "Volts", Process = "Avg", Description = "Battery voltage" },
                        new StationColumn { Name = "Count", Type = ZenlelixType.Int4 },
                        new StationColumn { Name = "Flag", Type = ZenlelixType.Bool },
                        new StationColumn { Name = "Temp", Type = ZenlelixType.Ieee4, Units = "degC", Process = "Avg", Dimensions = new uint[] { 3 } },
                        new StationColumn { Name = "Label", Type = ZenlelixType.Ascii, Dimensions = new uint[] { 12 } },
                    },
                },
            };
            MakeRecords();
            foreach (StationTable table in Tables)
            {
                Areas.Add(new StationArea
                {
                    Name = table.Name,
                    Persistance = CollectAreaPersistance.TableDefBound,
                    Settings = new SortedDictionary<uint, KeptSetting>
                    {
                        { (uint)LoggerNetCollectAreaSettings.TablesWritten, KeptSetting.Make("L", (object)new[] { table.Name }) },
                        { (uint)LoggerNetCollectAreaSettings.ScheduleEnabled, KeptSetting.Make("b", true) },
                        { (uint)LoggerNetCollectAreaSettings.CacheData, KeptSetting.Make("b", true) },
                        { (uint)LoggerNetCollectAreaSettings.DataFileOutputOption, KeptSetting.Make("u", LoggerNetCollectAreaDataFileOutputOption.AppendToFile) },
                        { (uint)LoggerNetCollectAreaSettings.DataFileOutputName, KeptSetting.Make("a", device.Name + "_" + table.Name + ".dat") },
                        { (uint)LoggerNetCollectAreaSettings.TableLastRecNo, KeptSetting.Make("u", 0) },
                        { (uint)LoggerNetCollectAreaSettings.TableMaxRecordsToPoll, KeptSetting.Make("u", 0) },
                    },
                });
            }
            Settings = new SortedDictionary<uint, KeptSetting>
            {
                { (uint)LoggerNetDeviceSettings.ClkChkSched, KeptSetting.Make("bluu", false, 0, 86400000, 5000) },
                { (uint)LoggerNetDeviceSettings.MaxTimeOnline, KeptSetting.Make("u", 0) },
                { (uint)LoggerNetDeviceSettings.CollectSched, KeptSetting.Make("bluuuu", false, 0, 3600000, 0, 3, 0) },
                { (uint)LoggerNetDeviceSettings.SecurityCode, KeptSetting.Make("a", "") },
                { (uint)LoggerNetDeviceSettings.DoHoleCollect, KeptSetting.Make("b", true) },
                { (uint)LoggerNetDeviceSettings.TzDiff, KeptSetting.Make("i", 0) },
                { (uint)LoggerNetDeviceSettings.PakbusNodeIdentifier, KeptSetting.Make("s", device.Id) },
                { (uint)LoggerNetDeviceSettings.CurrentProgramName, KeptSetting.Make("a", ProgramName) },
                { (uint)LoggerNetDeviceSettings.UserDescription, KeptSetting.Make("w", "") },
            };
        }

        /// <summary>
        /// The time of the station's clock.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now + Offset; }
        }

        public long Seconds
        {
            get { return (long)(Now - Epoch).TotalSeconds; }
        }

        public string ProgramName
        {
            get { return "CPU:" + Device.Name + ".CR1"; }
        }

        public StationTable Table(string name)
        {
            return Tables.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public StationArea Area(string name)
        {
            return Areas.FirstOrDefault(a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Makes the records due on the station's clock since the last one (the last ten seconds
        /// for a new table), keeping at most a table's size of them.
        /// </summary>
        public void MakeRecords()
        {
            foreach (StationTable table in Tables.Where(t => t.Interval > 0))
            {
                var interval = TimeSpan.FromTicks(table.Interval / 100);
                StationRecord last = table.Records.LastOrDefault();
                DateTime now = Now;
                DateTime next = last != null ? last.Stamp + interval : new DateTime(now.Ticks - now.Ticks % interval.Ticks) - TimeSpan.FromTicks(interval.Ticks * 9);
                // Records come only from this loop, one per interval of the station's clock. Their
                // values are computed from the record number and are never measured: record 7
                // always holds BattV 12.7, Count 7, Flag true, Temp 23, 24 and 25, and Label
                // "Rec7".
                for (uint recNum = last != null ? last.RecNum + 1 : 1; next <= now; recNum++, next += interval)
                {
                    table.Records.Add(new StationRecord
                    {
                        RecNum = recNum,
                        Stamp = next,
                        Values = new object[]
                        {
                            12 + recNum % 10 / 10f, (int)recNum, recNum % 2 == 1,
                            new[] { 21f + recNum % 5, 22f + recNum % 5, 23f + recNum % 5 }, "Rec" + recNum
                        },
                    });
                }
                if (table.Records.Count > table.Size)
                    table.Records.RemoveRange(0, table.Records.Count - (int)table.Size);
            }
        }

        public static void AppendValue(ZenlelixStream stream, StationColumn column, object value)
        {
            switch (column.Type)
            {
                case ZenlelixType.Ieee4:
                    foreach (float element in value as float[] ?? new[] { (float)value })
                        stream.AppendIeee4(element);
                    break;
                case ZenlelixType.Int4:
                    stream.AppendInt4((int)value);
                    break;
                case ZenlelixType.Bool:
                    stream.AppendBool((bool)value);
                    break;
                case ZenlelixType.Ascii:
                    string text = (string)value;
                    for (int i = 0; i < column.Dimensions[0]; i++)
                        stream.AppendAscii(i < text.Length ? text[i] : '\0');
                    break;
            }
        }

        /// <summary>
        /// Reads a variable's value of a type the station's variables have; null for another type.
        /// </summary>
        public static object ReadValue(ZenlelixStream stream, ZenlelixType type)
        {
            switch (type)
            {
                case ZenlelixType.Ieee4: return stream.ReadIeee4();
                case ZenlelixType.Int4: return stream.ReadInt4();
                case ZenlelixType.Bool: return stream.ReadBool();
                default: return null;
            }
        }
    }

    partial class Session
    {
        /// <summary>
        /// The transactions of this device session's enumerations of the station's collect areas,
        /// of its settings, and of collect area settings (by area name); 0 for none.
        /// </summary>
        public uint AreasEnumerateTransNum { get; set; }
        public uint SettingsEnumerateTransNum { get; set; }
        public Dictionary<uint, string> AreaSettingsEnumerates { get; } = new Dictionary<uint, string>();

        /// <summary>
        /// Transactions holding the station's communication resource.
        /// </summary>
        public HashSet<uint> CommResources { get; } = new HashSet<uint>();
    }

    partial class StandInServer
    {
        readonly Dictionary<uint, Station> stations = new Dictionary<uint, Station>();
        Timer recordTimer;

        /// <summary>
        /// The station of a device session; a session of another device gets the message refused.
        /// </summary>
        bool findStation(Session session, ZenlelixMsg msg, out Station station)
        {
            station = null;
            MapDevice device = networkMap.FirstOrDefault(d => d.Id == session.DeviceId);
            if (device == null || !DeviceSupport.IsALogger(device.Type))
            {
                Reject(session, msg.MessageType, ZenlelixMessageRejectionReasons.Unsupported);
                return false;
            }
            if (!stations.TryGetValue(device.Id, out station))
            {
                station = new Station(device);
                stations.Add(device.Id, station);
                if (recordTimer == null)
                    recordTimer = new Timer(state => { lock (this) makeRecords(); }, null, 1000, 1000);
            }
            return true;
        }

        /// <summary>
        /// Every second: each station makes its records and its data broker advises them.
        /// </summary>
        void makeRecords()
        {
            foreach (Station station in stations.Values)
            {
                station.MakeRecords();
                adviseRecords(station);
            }
        }

        IEnumerable<Session> sessionsOf(Station station)
        {
            return AllSessions.Where(s => s.DeviceId == station.Device.Id);
        }

        #region Clock
        /// <summary>
        /// The answer carries the station's clock in seconds since 1990 and the server's clock less
        /// the station's, in seconds.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.ClockCheckCmd)]
        void clockCheck(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (findStation(session, msg, out station))
                sendClock(session, LoggerNetDeviceMessages.ClockCheckAck, msg.ReadUInt31(), ClockCheckResponse.WasChecked, station);
        }

        /// <summary>
        /// Sets the station's clock to the server's; the answer carries the clock as it was and the
        /// correction made.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.ClockSetCmd)]
        void clockSet(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (findStation(session, msg, out station))
            {
                sendClock(session, LoggerNetDeviceMessages.ClockSetAck, msg.ReadUInt31(), ClockCheckResponse.WasSet, station);
                station.Offset = TimeSpan.Zero;
            }
        }

        static void sendClock(Session session, LoggerNetDeviceMessages ackType, uint transNum, ClockCheckResponse response, Station station)
        {
            ZenlelixMsg ack = NewMessage(ackType);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4((uint)response);
            ack.AppendInt8(station.Seconds);
            ack.AppendInt8(-(long)station.Offset.TotalSeconds);
            Send(session, ack);
        }
        #endregion

        #region Polling and program
        /// <summary>
        /// Collects the records made since the last poll; status and answer carry the values
        /// expected and stored (a record's values times the new records). Each table's collect
        /// area then holds the last record number collected.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.ManualPollCmd)]
        void manualPoll(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            bool sendStatus = msg.ReadBool();
            // A manual poll here only counts records and moves CollectedRecNum and TableLastRecNo
            // forward. No record is written anywhere, and the CacheData, DataFileOutputOption and
            // DataFileOutputName settings are kept but never read, whereas the real server stores
            // the data it collects. The values expected and the values stored are always sent as
            // the same number.
            station.MakeRecords();
            uint values = 0;
            foreach (StationTable table in station.Tables.Where(t => t.Interval > 0))
            {
                uint newest = table.Records.Last().RecNum;
                values += (uint)table.Records.Count(r => r.RecNum > table.CollectedRecNum) * (uint)table.Columns.Sum(c => c.ValueCount);
                table.CollectedRecNum = newest;
                StationArea area = station.Area(table.Name);
                if (area != null)
                    area.Settings[(uint)LoggerNetCollectAreaSettings.TableLastRecNo].Value = KeptSetting.Make("u", newest).Value;
            }
            if (sendStatus)
            {
                ZenlelixMsg status = NewMessage(LoggerNetDeviceMessages.ManualPollStatusNotification);
                status.AppendUInt4(transNum);
                status.AppendUInt31(values);
                status.AppendUInt31(values);
                Send(session, status);
            }
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.ManualPollAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(1);
            ack.AppendUInt31(values);
            ack.AppendUInt31(values);
            Send(session, ack);
        }

        [Handles(LoggerNetDeviceMessages.GetProgramStatisticsCmd)]
        void getProgramStatistics(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            // The program statistics are not read from any station. They are fixed text and
            // numbers, or values built from the device's type, id and name. The compile time is
            // the moment the Station class was first used, and the program signature is the
            // character sum of ProgramName.
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.GetProgramStatisticsAck);
            ack.AppendUInt4(msg.ReadUInt31());
            ack.AppendUInt4((uint)ProgramStatisticsResponse.Success);
            ack.AppendAsciiString(station.Device.Type + ".Std.1.0");
            ack.AppendUInt2(0x1A2B);
            ack.AppendAsciiString((1000 + station.Device.Id).ToString());
            ack.AppendAsciiString(station.ProgramName);
            ack.AppendUInt31(1);
            ack.AppendAsciiString(station.ProgramName);
            ack.AppendUInt2((ushort)station.ProgramName.Sum(c => c));
            ack.AppendInt8(Conversion.DateTimeToNanoSecondsSinceJan1990(Station.Compiled));
            ack.AppendAsciiString("Compiled in SequentialMode.");
            ack.AppendAsciiString(station.Device.Name);
            Send(session, ack);
        }

        [Handles(LoggerNetDeviceMessages.ManageCommResourceStartCmd)]
        void manageCommResourceStart(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            session.CommResources.Add(transNum);
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.ManageCommResourceStartAck);
            ack.AppendUInt4(transNum);
            Send(session, ack);
        }

        [Handles(LoggerNetDeviceMessages.ManageCommResourceStopCmd)]
        void manageCommResourceStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            bool held = session.CommResources.Remove(transNum);
            acknowledge(session, LoggerNetDeviceMessages.ManageCommResourceStoppedNotification, transNum,
                (uint)(held ? DeviceManageCommStoppedResponse.ClientStopped : DeviceManageCommStoppedResponse.InvalidTransNum));
        }
        #endregion

        #region Variables
        /// <summary>
        /// Sets a variable of the Public table: the value must have the column's type.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.SetVariableCmd)]
        void setVariable(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationTable table = station.Table(msg.ReadUnicodeString());
            string columnName = msg.ReadUnicodeString();
            StationColumn column = table?.Column(columnName);
            var type = (ZenlelixType)msg.ReadUInt31();
            uint indexes = msg.ReadUInt4();
            msg.Position += 4 * indexes;
            object value = Station.ReadValue(msg, type);

            SetVariableResponse response = SetVariableResponse.VariableWasSet;
            if (table == null)
                response = SetVariableResponse.InvalidTableName;
            else if (column == null)
                response = SetVariableResponse.InvalidColumnName;
            else if (table.Interval > 0)
                response = SetVariableResponse.ColumnUnsettable;
            else if (value == null)
                response = SetVariableResponse.InvalidDataType;
            else if (type != column.Type)
                response = SetVariableResponse.DataTypeCannotBeTranslated;
            else if (indexes > 0)
                response = SetVariableResponse.InvalidSubscript;
            else
                table.Records[0].Values[table.Columns.IndexOf(column)] = value;
            acknowledge(session, LoggerNetDeviceMessages.SetVariableAck, transNum, (uint)response);
        }

        /// <summary>
        /// Answers the newest value of a table's column: the outcome, the type, the number of
        /// values and the value; a refusal carries no type and no value.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.GetVariableCmd)]
        void getVariable(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationTable table = station.Table(msg.ReadUnicodeString());
            string columnName = msg.ReadUnicodeString();
            StationColumn column = table?.Column(columnName);
            uint indexes = msg.ReadUInt31();

            GetVariableOutcome outcome = GetVariableOutcome.VariableGotten;
            if (table == null)
                outcome = GetVariableOutcome.InvalidTableName;
            else if (column == null)
                outcome = GetVariableOutcome.InvalidColumnName;
            else if (indexes > 0 || column.Dimensions.Length > 0)
                outcome = GetVariableOutcome.InvalidSubscript;

            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.GetVariableAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt31((uint)outcome);
            if (outcome == GetVariableOutcome.VariableGotten)
            {
                ack.AppendUInt31((uint)column.Type);
                ack.AppendUInt31(1);
                Station.AppendValue(ack, column, table.Records.Last().Values[table.Columns.IndexOf(column)]);
            }
            else
            {
                ack.AppendUInt31((uint)ZenlelixType.Unassigned);
                ack.AppendUInt31(0);
            }
            Send(session, ack);
        }
        #endregion

        #region Settings
        static void appendSettings(ZenlelixMsg msg, SortedDictionary<uint, KeptSetting> settings, IEnumerable<uint> ids)
        {
            msg.AppendInt4(ids.Count());
            foreach (uint id in ids)
            {
                msg.AppendUInt4(id);
                msg.AppendUInt31((uint)settings[id].Value.Length);
                msg.Write(settings[id].Value, 0, settings[id].Value.Length);
            }
        }

        /// <summary>
        /// Reads the count and the settings (id, length, value) of a set command and keeps each
        /// value that has its setting's form. Returns each setting's result; changed gets the ids
        /// kept.
        /// </summary>
        static List<KeyValuePair<uint, uint>> setSettings(ZenlelixMsg msg, SortedDictionary<uint, KeptSetting> settings, List<uint> changed)
        {
            var results = new List<KeyValuePair<uint, uint>>();
            for (uint n = msg.ReadUInt31(); n > 0; n--)
            {
                uint id = msg.ReadUInt31();
                byte[] value = msg.ReadByteArray((int)msg.ReadUInt31());
                KeptSetting setting;
                uint result = !settings.TryGetValue(id, out setting) ? 2u : !setting.Fits(value) ? 3u : 1u;
                if (result == 1)
                {
                    setting.Value = value;
                    changed.Add(id);
                }
                results.Add(new KeyValuePair<uint, uint>(id, result));
            }
            return results;
        }

        static void appendResults(ZenlelixMsg msg, List<KeyValuePair<uint, uint>> results)
        {
            msg.AppendUInt31((uint)results.Count);
            foreach (var result in results)
            {
                msg.AppendUInt31(result.Key);
                msg.AppendUInt31(result.Value);
            }
        }

        /// <summary>
        /// Sends the station's settings with the given ids to the sessions that enumerate them.
        /// </summary>
        void settingsChanged(Station station, IEnumerable<uint> ids)
        {
            foreach (Session enumerator in sessionsOf(station).Where(s => s.SettingsEnumerateTransNum != 0))
            {
                ZenlelixMsg notification = NewMessage(LoggerNetDeviceMessages.SettingsEnumerateNotification);
                notification.AppendUInt4(enumerator.SettingsEnumerateTransNum);
                appendSettings(notification, station.Settings, ids);
                Send(enumerator, notification);
            }
        }

        /// <summary>
        /// A station sends the settings it keeps; a port or a router has only its description and
        /// its time online, which stay at their defaults.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.SettingsEnumerateStartCmd)]
        void settingsEnumerateStart(Session session, ZenlelixMsg msg)
        {
            MapDevice device = networkMap.FirstOrDefault(d => d.Id == session.DeviceId);
            if (device != null && !DeviceSupport.IsALogger(device.Type))
            {
                var settings = new SortedDictionary<uint, KeptSetting>
                {
                    { (uint)LoggerNetDeviceSettings.MaxTimeOnline, KeptSetting.Make("u", 0) },
                    { (uint)LoggerNetDeviceSettings.UserDescription, KeptSetting.Make("w", "") },
                };
                session.SettingsEnumerateTransNum = msg.ReadUInt31();
                ZenlelixMsg notification = NewMessage(LoggerNetDeviceMessages.SettingsEnumerateNotification);
                notification.AppendUInt4(session.SettingsEnumerateTransNum);
                appendSettings(notification, settings, settings.Keys);
                Send(session, notification);
                return;
            }
            Station station;
            if (!findStation(session, msg, out station))
                return;
            session.SettingsEnumerateTransNum = msg.ReadUInt31();
            settingsChanged(station, station.Settings.Keys);
        }

        [Handles(LoggerNetDeviceMessages.SettingsEnumerateStopCmd)]
        void settingsEnumerateStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            session.SettingsEnumerateTransNum = 0;
            acknowledge(session, LoggerNetDeviceMessages.SettingsEnumerateStoppedNotification, transNum, 1);
        }

        /// <summary>
        /// The answer carries the outcome (1) and each setting's result; the settings kept then go
        /// to the sessions that enumerate them.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.SetSettingsCmd)]
        void setDeviceSettings(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            var changed = new List<uint>();
            var results = setSettings(msg, station.Settings, changed);
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.SetSettingsAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(1);
            appendResults(ack, results);
            Send(session, ack);
            if (changed.Count > 0)
                settingsChanged(station, changed);
        }
        #endregion

        #region Collect areas
        void areaAdded(Station station, StationArea area)
        {
            foreach (Session enumerator in sessionsOf(station).Where(s => s.AreasEnumerateTransNum != 0))
                Send(enumerator, areasNotification(enumerator.AreasEnumerateTransNum, new[] { area }));
        }

        void areaDeleted(Station station, StationArea area)
        {
            station.Areas.Remove(area);
            foreach (Session enumerator in sessionsOf(station).Where(s => s.AreasEnumerateTransNum != 0))
            {
                ZenlelixMsg notification = NewMessage(LoggerNetDeviceMessages.CollectAreasEnumerateDeletedNotification);
                notification.AppendUInt4(enumerator.AreasEnumerateTransNum);
                notification.AppendUnicodeString(area.Name);
                Send(enumerator, notification);
            }
        }

        void areaSettingsChanged(Station station, StationArea area, IEnumerable<uint> ids)
        {
            foreach (Session enumerator in sessionsOf(station))
            {
                foreach (var enumeration in enumerator.AreaSettingsEnumerates.Where(e => e.Value.Equals(area.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    ZenlelixMsg notification = NewMessage(LoggerNetDeviceMessages.CollectAreaSettingsEnumerateNotification);
                    notification.AppendUInt4(enumeration.Key);
                    appendSettings(notification, area.Settings, ids);
                    Send(enumerator, notification);
                }
            }
        }

        static ZenlelixMsg areasNotification(uint transNum, IEnumerable<StationArea> areas)
        {
            ZenlelixMsg msg = NewMessage(LoggerNetDeviceMessages.CollectAreasEnumerateAddedNotification);
            msg.AppendUInt4(transNum);
            msg.AppendUInt31((uint)areas.Count());
            foreach (StationArea area in areas)
            {
                msg.AppendUnicodeString(area.Name);
                msg.AppendUInt31((uint)area.Persistance);
                msg.AppendUInt31(area.AreaType);
            }
            return msg;
        }

        [Handles(LoggerNetDeviceMessages.CollectAreasEnumerateStartCmd)]
        void collectAreasEnumerateStart(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            session.AreasEnumerateTransNum = msg.ReadUInt31();
            Send(session, areasNotification(session.AreasEnumerateTransNum, station.Areas));
        }

        [Handles(LoggerNetDeviceMessages.CollectAreasEnumerateStopCmd)]
        void collectAreasEnumerateStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            session.AreasEnumerateTransNum = 0;
            acknowledge(session, LoggerNetDeviceMessages.CollectAreasEnumerateStoppedNotification, transNum, 1);
        }

        [Handles(LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStartCmd)]
        void collectAreaSettingsEnumerateStart(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationArea area = station.Area(msg.ReadUnicodeString());
            if (area == null)
            {
                acknowledge(session, LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStoppedNotification, transNum, 2);
                return;
            }
            session.AreaSettingsEnumerates[transNum] = area.Name;
            ZenlelixMsg notification = NewMessage(LoggerNetDeviceMessages.CollectAreaSettingsEnumerateNotification);
            notification.AppendUInt4(transNum);
            appendSettings(notification, area.Settings, area.Settings.Keys);
            Send(session, notification);
        }

        [Handles(LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStopCmd)]
        void collectAreaSettingsEnumerateStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            session.AreaSettingsEnumerates.Remove(transNum);
            acknowledge(session, LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStoppedNotification, transNum, 1);
        }

        /// <summary>
        /// The answer carries the outcome and each setting's result; the settings kept then go to
        /// the sessions that enumerate the area's settings.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.CollectAreaSettingsSetCmd)]
        void collectAreaSettingsSet(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationArea area = station.Area(msg.ReadUnicodeString());
            var changed = new List<uint>();
            var results = area == null ? new List<KeyValuePair<uint, uint>>() : setSettings(msg, area.Settings, changed);
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.CollectAreaSettingsSetAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(area == null ? 2u : 1u);
            appendResults(ack, results);
            Send(session, ack);
            if (changed.Count > 0)
                areaSettingsChanged(station, area, changed);
        }

        /// <summary>
        /// An area of a table gets its settings back as they were; an area that a client created is
        /// removed.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.CollectAreaResetCmd)]
        void collectAreaReset(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationArea area = station.Area(msg.ReadUnicodeString());
            if (area != null && area.Persistance <= CollectAreaPersistance.TableDefBound)
            {
                foreach (KeptSetting setting in area.Settings.Values)
                    setting.Value = setting.Default;
                areaSettingsChanged(station, area, area.Settings.Keys);
            }
            else if (area != null)
            {
                areaDeleted(station, area);
            }
            acknowledge(session, LoggerNetDeviceMessages.CollectAreaResetAck, transNum, area == null ? 2u : 1u);
        }

        /// <summary>
        /// Makes a copy of an area under the name asked for (made unique when it is taken or empty):
        /// a client-created area if permanent, else one of the transaction. The enumerating sessions
        /// are told of it before the answer, which carries its name.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.TableAreaCloneCmd)]
        void tableAreaClone(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationArea source = station.Area(msg.ReadUnicodeString());
            string name = msg.ReadUnicodeString();
            bool permanent = msg.ReadBool();
            if (source == null)
            {
                acknowledge(session, LoggerNetDeviceMessages.TableAreaCloneAck, transNum, 2);
                return;
            }
            string baseName = name.Length > 0 ? name : source.Name;
            for (int n = 1; name.Length == 0 || station.Area(name) != null; n++)
                name = baseName + "_" + n;
            var clone = new StationArea
            {
                Name = name,
                Persistance = permanent ? CollectAreaPersistance.ClientCreated : CollectAreaPersistance.TransactionCreated,
                AreaType = source.AreaType,
                Settings = new SortedDictionary<uint, KeptSetting>(source.Settings.ToDictionary(
                    s => s.Key, s => new KeptSetting { Form = s.Value.Form, Value = s.Value.Value, Default = s.Value.Value })),
            };
            station.Areas.Add(clone);
            areaAdded(station, clone);
            ZenlelixMsg ack = NewMessage(LoggerNetDeviceMessages.TableAreaCloneAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(1);
            ack.AppendUnicodeString(clone.Name);
            Send(session, ack);
        }

        [Handles(LoggerNetDeviceMessages.CollectAreaDeleteCmd)]
        void collectAreaDelete(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationArea area = station.Area(msg.ReadUnicodeString());
            if (area != null)
                areaDeleted(station, area);
            acknowledge(session, LoggerNetDeviceMessages.CollectAreaDeleteAck, transNum, area == null ? 2u : 1u);
        }
        #endregion
    }
}
