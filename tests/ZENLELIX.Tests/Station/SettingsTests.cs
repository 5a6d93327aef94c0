/*
 * Checks how Settings<T> writes and reads values, without any connection. Values are queued with
 * AddNewSettings or AddNewSetting and written out through NewSettingsStream. Read then puts the
 * entry count in front, wraps everything in a ZenlelixMsg and passes it to ReadSettingsFromMessage
 * on a second Settings<T>. Read also asserts that the whole message was consumed and that
 * OnSettings reported exactly the settings now held. The tests cover device, collect-area and
 * server setting ids, struct values, skipped unknown ids, and the exception thrown for a known id
 * with no reader.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZENLELIX.Tools.Clients.Device;
using ZENLELIX.Tools.LoggerNet.DeviceStructs;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.Stations
{
    public class SettingsTests
    {
        /// <summary>
        /// Queues the values, writes them with NewSettingsStream and reads that stream back into a
        /// new Settings object, the way a server's settings notification is read.
        /// </summary>
        static IDictionary<T, object> RoundTrip<T>(Dictionary<T, object> values)
        {
            // The cast picks the DeviceBase constructor overload for the null argument.
            var written = new Settings<T>((DeviceBase)null);
            Assert.True(written.AddNewSettings(values));
            ZenlelixStream stream = written.NewSettingsStream;
            // NewSettingsStream holds only the entries. The count goes in front of them in Read.
            return Read<T>(values.Count, stream.ToArray());
        }

        static IDictionary<T, object> Read<T>(int count, byte[] entries)
        {
            var msg = new ZenlelixMsg();
            // Layout: the entry count, then the entries as written, each an id, a byte length and
            // the value bytes.
            msg.AppendInt4(count);
            msg.Write(entries, 0, entries.Length);
            // Rewound so ReadSettingsFromMessage starts at the count.
            msg.Position = 0;
            var read = new Settings<T>((DeviceBase)null);
            Settings<T>.SettingEventArgs changed = null;
            read.OnSettings += (sender, e) => changed = e;
            read.ReadSettingsFromMessage(msg);
            // Position equal to Length shows every entry, skipped ones included, was consumed
            // exactly.
            Assert.Equal(msg.Length, msg.Position);
            // changed is set by the handler. If OnSettings never fired it would stay null and this
            // line would fail.
            Assert.Equal(read.SettingsDictionary, changed.ChangedSettings);
            return read.SettingsDictionary;
        }

        [Fact]
        public void DeviceSettings_OfEachTypeAreWrittenAndReadBack()
        {
            // One value of each kind: structs, a clkStart that needs more than 32 bits, a uint
            // above int.MaxValue, byte, ushort, a negative int, strings with and without a
            // non-ASCII character, and bool.
            var values = new Dictionary<LoggerNetDeviceSettings, object>
            {
                { LoggerNetDeviceSettings.ClkChkSched, new ClkChkSched { clkChkOn = true, clkStart = 1234567890123, clkInterval = 3600, clkMaxDev = 5 } },
                { LoggerNetDeviceSettings.MaxTimeOnline, 60u },
                { LoggerNetDeviceSettings.PakbusRouteBroadcastInterval, 3000000000u },
                { LoggerNetDeviceSettings.SwitchID, (byte)7 },
                { LoggerNetDeviceSettings.Bmp1StationID, (ushort)513 },
                { LoggerNetDeviceSettings.TzDiff, -3600 },
                { LoggerNetDeviceSettings.SecurityCode, "1234" },
                { LoggerNetDeviceSettings.PhoneModemType, "Modem \u00e9" },
                { LoggerNetDeviceSettings.DoHoleCollect, true },
                { LoggerNetDeviceSettings.ExtraRespTime, 250u },
                { LoggerNetDeviceSettings.CollectSched, new CollectSched { collectOn = true, collectInt = 60000, primMaxRetryCount = 3 } },
                { LoggerNetDeviceSettings.LgrProg, new LgrProgInf { respCode = 1, progName = "p.cr1", when = 9, resultText = "ok" } },
                { LoggerNetDeviceSettings.LowLevelPoll, new LowLevelPoll { interval = 1000, routerOffset = 2, computerOffset = 3 } },
            };
            // Dictionary equality compares key by key, so every value read back, struct ones
            // included, must equal the one written.
            Assert.Equal(values, RoundTrip(values));
        }

        [Fact]
        public void CollectAreaAndServerSettings_OfEachTypeAreWrittenAndReadBack()
        {
            // Lists and a dictionary, including an empty string inside a list and a non-ASCII
            // table name.
            var area = new Dictionary<LoggerNetCollectAreaSettings, object>
            {
                { LoggerNetCollectAreaSettings.TablesWritten, new List<string> { "Data", "T\u00e4gl" } },
                { LoggerNetCollectAreaSettings.RwisSnapShotSourceFilePaths, new List<string> { "a.dat", "" } },
                { LoggerNetCollectAreaSettings.InlocIds, new Dictionary<ushort, string> { { 1, "BattV" }, { 2, "Temp" } } },
                { LoggerNetCollectAreaSettings.TableLastRecNo, 4000000000u },
                { LoggerNetCollectAreaSettings.ScheduleEnabled, false },
                { LoggerNetCollectAreaSettings.DataFileOutputName, "out.dat" },
            };
            Assert.Equal(area, RoundTrip(area));

            var server = new Dictionary<LoggerNetServerSettings, object>
            {
                { LoggerNetServerSettings.AutoBackupBase, -5L },
                { LoggerNetServerSettings.AutoBackupExtraPaths, new List<string> { "/x", "/y" } },
                { LoggerNetServerSettings.IpManagerPort, (ushort)6785 },
                { LoggerNetServerSettings.dirSeparator, (byte)'/' },
                { LoggerNetServerSettings.userNotes, "notes" },
            };
            Assert.Equal(server, RoundTrip(server));

            var log = new LogCtrlStruct { toDisc = true, baleCnt = 3, baleSize = 1024 };
            // LogCtrlStruct is compared field by field instead of as a whole.
            var readLog = (LogCtrlStruct)RoundTrip(new Dictionary<LoggerNetServerSettings, object> { { LoggerNetServerSettings.TranSettings, log } })[LoggerNetServerSettings.TranSettings];
            // Boxed values are compared, so baleCnt and baleSize must come back as uint, not int.
            Assert.Equal(new object[] { true, 3u, 1024u }, new object[] { readLog.toDisc, readLog.baleCnt, readLog.baleSize });
        }

        [Fact]
        public void Reading_FillsTheStructSettings_SkipsUnknownIds_AndStopsAtOneNotImplemented()
        {
            var entries = new ZenlelixStream();
            // Writes entries by hand, in the same id, length and value layout, so an id the enum
            // does not name can be included.
            Action<uint, Action<ZenlelixStream>> entry = (id, write) =>
            {
                var value = new ZenlelixStream();
                write(value);
                entries.AppendUInt4(id);
                entries.AppendUInt31((uint)value.Length);
                entries.Write(value.ToArray(), 0, (int)value.Length);
            };
            entry((uint)LoggerNetDeviceSettings.CollectSched, s => new CollectSched().AppendToZenlelixStream(s));
            // Seven entries go in and four come out. Id 99 is skipped, and Position reaching
            // Length shows its declared length was passed over exactly.
            entry(99, s => s.AppendAsciiString("unknown"));
            entry((uint)LoggerNetDeviceSettings.Bmp3StationID, s => s.AppendUInt2(12));
            entry((uint)LoggerNetDeviceSettings.PakbusTcpMaintainedNodes, s => { s.AppendUInt31(1); s.AppendUInt2(4); });
            entry((uint)LoggerNetDeviceSettings.LgrProg, s => new LgrProgInf { respCode = 1, progName = "p.cr1", when = 9, resultText = "ok" }.AppendToZenlelixStream(s));
            entry((uint)LoggerNetDeviceSettings.LowLevelPoll, s => new LowLevelPoll { interval = 1, routerOffset = 2, computerOffset = 3 }.AppendToZenlelixStream(s));
            entry((uint)LoggerNetDeviceSettings.TablesToExclude, s => { s.AppendUInt31(2); s.AppendUnicodeString("Public"); s.AppendUnicodeString("Status"); });

            // 7 matches the number of entries built above.
            IDictionary<LoggerNetDeviceSettings, object> read = Read<LoggerNetDeviceSettings>(7, entries.ToArray());
            Assert.Equal(4, read.Count);
            Assert.Equal("p.cr1", ((LgrProgInf)read[LoggerNetDeviceSettings.LgrProg]).progName);
            Assert.Equal(3u, ((LowLevelPoll)read[LoggerNetDeviceSettings.LowLevelPoll]).computerOffset);
            Assert.Equal(new[] { "Public", "Status" }, ((TablesToExclude)read[LoggerNetDeviceSettings.TablesToExclude]).tables);
            // Also checks TablesToExclude on its own: written with AppendToZenlelixStream,
            // rewound, then read by the stream constructor.
            var excluded = new ZenlelixStream();
            new TablesToExclude { tables = { "Public", "Status" } }.AppendToZenlelixStream(excluded);
            excluded.Position = 0;
            Assert.Equal(new[] { "Public", "Status" }, new TablesToExclude(excluded).tables);

            // The eighth entry, StatUpdateInt, makes the whole read throw NotImplementedException
            // instead of being skipped like id 99. The count becomes 8 because the first seven
            // entries stay in the stream.
            entry((uint)LoggerNetDeviceSettings.StatUpdateInt, s => s.AppendUInt31(1));
            Assert.Throws<NotImplementedException>(() => Read<LoggerNetDeviceSettings>(8, entries.ToArray()));
        }

        [Fact]
        public void AddNewSetting_QueuesOnlyKnownSettingsWhenAsked_AndAWrongValueTypeKeepsTheQueue()
        {
            var settings = new Settings<LoggerNetDeviceSettings>((DeviceBase)null);
            // With true as the third argument, a setting the object does not already hold is
            // refused. An empty Settings holds none, so nothing is queued.
            Assert.False(settings.AddNewSetting(LoggerNetDeviceSettings.MaxTimeOnline, 60u, true));
            Assert.Equal(0, settings.NewSettingsStream.Length);

            // An int where a uint belongs is still queued. Only writing NewSettingsStream throws
            // InvalidCastException.
            Assert.True(settings.AddNewSetting(LoggerNetDeviceSettings.MaxTimeOnline, 60));
            Assert.Throws<InvalidCastException>(() => settings.NewSettingsStream);
            // Queuing the same id with a uint replaces the bad value. The stream then holds one
            // entry, which reads back as 60u.
            Assert.True(settings.AddNewSetting(LoggerNetDeviceSettings.MaxTimeOnline, 60u));
            Assert.Equal(60u, Read<LoggerNetDeviceSettings>(1, settings.NewSettingsStream.ToArray())[LoggerNetDeviceSettings.MaxTimeOnline]);
        }
    }
}
