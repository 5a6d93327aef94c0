/*
 * Runs data collection for station CR800_1 through the shared StandIn fixture, with the test class
 * itself as the StationClient. It checks table definitions, batched data advises and the errors
 * for refused requests. A second test starts a new definition enumeration by reflection and feeds
 * HandleMessage a hand-built deletion notice. TableDefinitionTests needs no server. It writes
 * definition messages by hand and checks how Table.LoadDefinitions names array pieces, updates
 * known columns and rejects counts the message cannot hold, and how ZenlelixTypeConverter groups
 * the wire types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using ZENLELIX.Tests.Stations;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.Clients.Station;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.TableData;
using static ZENLELIX.Tests.StandInFixture;

namespace ZENLELIX.Tests.DataCollection
{
    [Collection("StandIn")]
    public class DataCollectorTests : StationClient
    {
        [Fact]
        public void Collection_DefinesTheTables_AndAdvisesTheRecordsTheStationMade()
        {
            StationDevice station = Station("CR800_1");
            var defined = new List<string>();
            bool stationDefined = false;
            station.OnTableDefined += (sender, e) => defined.Add(e.MyTable.Name);
            station.OnStationDefined += (sender, e) => stationDefined = true;
            DataCollector collector = station.MyDataCollector;
            WaitFor(() => stationDefined);
            Assert.Equal(new[] { "Public", "Data" }, defined);
            Table data = station.GetTable("Data");
            // RecNum and TimeStamp precede the data columns, and the array Temp gives one column
            // per element.
            Assert.Equal(new[] { "RecNum", "TimeStamp", "BattV", "Count", "Flag", "Temp(1)", "Temp(2)", "Temp(3)", "Label" }, data.Columns.Values.Select(c => c.Name));
            // 1000000000 agrees with the one-second spacing between records checked below.
            Assert.Equal(1000000000L, data.Interval);

            // Each batch is read with the table's columns while the message is handed on.
            var records = new List<List<object>>();
            // Columns are read in order from the same message, so each ReadDataValue leaves the
            // position at the next value and numRecords rows come out.
            collector.OnDataCollected += (sender, e) =>
            {
                for (uint i = 0; i < e.numRecords; i++)
                    records.Add(e.MyTable.Columns.Values.Select(c => c.ReadDataValue(c.DataType, e.msg)).ToList());
            };
            // Two records per batch, starting at record 1: the first advise yields RecNum 1 and 2,
            // the continuation 3 and 4.
            collector.MaxRecords = 2;
            collector.StartOption = StartOptions.AtRecordID;
            collector.StartRecNum = 1;
            Assert.NotEqual(0u, collector.StartDataAdvise("Data"));
            WaitFor(() => records.Count == 2);
            Assert.Equal("Battery voltage", data.GetColumn("BattV").Description);
            Assert.True(collector.ContinueDataAdvise("Data"));
            WaitFor(() => records.Count == 4);
            Assert.True(collector.StopDataAdvise("Data"));

            for (int i = 0; i < records.Count; i++)
            {
                // Every expected value derives from RecNum n. For n = 3 that is BattV 12.3, Count
                // 3, Flag true, Temps 24, 25 and 26, and Label "Rec3". The time stamp, column 1,
                // is left out here and checked instead as a one-second step.
                uint n = (uint)records[i][0];
                Assert.Equal(new object[] { 1 + (uint)i, 12 + n % 10 / 10f, (int)n, n % 2 == 1, 21f + n % 5, 22f + n % 5, 23f + n % 5, "Rec" + n },
                    records[i].Where((value, column) => column != 1));
                if (i > 0)
                    Assert.Equal(TimeSpan.FromSeconds(1), Conversion.NanoSecsSinceJan1990ToDateTime((long)records[i][1]) - Conversion.NanoSecsSinceJan1990ToDateTime((long)records[i - 1][1]));
            }

            // A table the station does not have is refused, and so is the continuation of a
            // stopped advise.
            station.UpdateTableList("NoSuchTable", TableDefEnumChangeResponse.TableAdded);
            // Errors receives the two refusals in request order, and the record count stays at
            // four.
            collector.StartDataAdvise("NoSuchTable");
            collector.ContinueDataAdvise("Data");
            WaitFor(() => Errors.Count == 2);
            Assert.Equal("Invalid table name specied", Errors[0]);
            Assert.StartsWith("DataBrokerException: The client has sent a message", Errors[1]);
            Assert.Equal(4, records.Count);
        }

        /// <summary>
        /// A later enumeration (changed tables are described again, deleted ones only dropped)
        /// marks the station defined again once its own definitions have come.
        /// </summary>
        [Fact]
        public void LaterEnumerations_DefineTheStationAgain()
        {
            StationDevice station = Station("CR800_1");
            int defined = 0;
            station.OnStationDefined += (sender, e) => defined++;
            DataCollector collector = station.MyDataCollector;
            WaitFor(() => defined == 1);
            // TableDefinitionsEnumerateCmd is non-public, so reflection calls it with the
            // collector's GetTransNum and false to start a second enumeration.
            typeof(DataBrokerBase).GetMethod("TableDefinitionsEnumerateCmd", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(collector, new object[] { collector.GetTransNum(), false });
            WaitFor(() => defined == 2);

            // The notification carries a transaction number, TransWillContinue and a count of one,
            // then "Data" with TableDeleted.
            var msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.TableDefinitionsEnumerateNotification);
            msg.AppendUInt4(collector.GetTransNum());
            msg.AppendUInt4((uint)TableDefEnumResponse.TransWillContinue);
            msg.AppendUInt4(1);
            msg.AppendUnicodeString("Data");
            msg.AppendUInt4((uint)TableDefEnumChangeResponse.TableDeleted);
            // The message is rebuilt from its sendable bytes before HandleMessage reads it.
            // Afterwards the station is defined a third time and Data is gone.
            Assert.True(collector.HandleMessage(new ZenlelixMsg(msg.GetSendableMessage())));
            Assert.Equal(3, defined);
            Assert.Null(station.GetTable("Data"));
        }
    }

    public class TableDefinitionTests
    {
        /// <summary>
        /// One column of an extended table definition: name, description, type, modifying command,
        /// units, process, dimensions, pieces (size and start indexes) and aliases (name, start
        /// indexes and size).
        /// </summary>
        static void AppendColumn(ZenlelixMsg msg, string name, ZenlelixType type, uint[] dimensions, params (uint Size, uint[] Start)[] pieces)
        {
            msg.AppendUnicodeString(name);
            msg.AppendUnicodeString(name + " description");
            msg.AppendUInt4((uint)type);
            msg.AppendUInt4(0);
            msg.AppendUnicodeString("units");
            msg.AppendUnicodeString("Smp");
            // Index lists are written as their count followed by each index.
            Action<uint[]> appendIndexes = indexes => { msg.AppendUInt4((uint)indexes.Length); Array.ForEach(indexes, msg.AppendUInt4); };
            appendIndexes(dimensions);
            msg.AppendUInt4((uint)pieces.Length);
            foreach (var piece in pieces)
            {
                msg.AppendUInt4(piece.Size);
                appendIndexes(piece.Start);
            }
            // One alias, with all start indexes zero, one per dimension.
            msg.AppendUInt4(1);
            msg.AppendUnicodeString(name + "_alias");
            appendIndexes(new uint[dimensions.Length]);
            msg.AppendUInt4(1);
        }

        static Table Load(Action<ZenlelixMsg> columns, int count)
        {
            var msg = new ZenlelixMsg();
            // The header holds the interval, size and original size, then the column count.
            msg.AppendInt8(60000000000);
            msg.AppendUInt4(100);
            msg.AppendUInt4(50);
            msg.AppendInt4(count);
            columns(msg);
            // Reading starts from the beginning, and ending at Length proves every byte of the
            // definitions was consumed.
            msg.Position = 0;
            var table = new Table("Test", 1);
            table.LoadDefinitions(msg, true);
            Assert.Equal(msg.Length, msg.Position);
            return table;
        }

        [Fact]
        public void ExtendedDefinitions_NameTheArrayElementsThatThePiecesHold()
        {
            Table table = Load(msg =>
            {
                // Matrix is 2 by 3, and its piece takes 4 elements from (1,2) in row order: (1,2),
                // (1,3), then (2,1) and (2,2). For Names the last dimension, 8, is the string
                // length. The 16-character piece from (2,1) therefore holds the strings Names(2)
                // and Names(3).
                AppendColumn(msg, "Matrix", ZenlelixType.Ieee4, new uint[] { 2, 3 }, (4, new uint[] { 1, 2 }));
                AppendColumn(msg, "Names", ZenlelixType.Ascii, new uint[] { 3, 8 }, (16, new uint[] { 2, 1 }));
                AppendColumn(msg, "Note", ZenlelixType.Ascii, new uint[] { 8 });
                AppendColumn(msg, "Count", ZenlelixType.Int4, new uint[0]);
            }, 4);

            Assert.Equal(60000000000, table.Interval);
            Assert.Equal(100u, table.Size);
            Assert.Equal(50u, table.OriginalSize);
            Assert.Equal(new[] { "RecNum", "TimeStamp", "Matrix(1,2)", "Matrix(1,3)", "Matrix(2,1)", "Matrix(2,2)", "Names(2)", "Names(3)", "Note", "Count" },
                table.Columns.Values.Select(c => c.Name));
            // RecNum is read as UInt4 and TimeStamp as Int8, ahead of the first array element.
            Assert.Equal(new object[] { ZenlelixType.UInt4, ZenlelixType.Int8, ZenlelixType.Ieee4 }, table.Columns.Values.Take(3).Select(c => (object)c.DataType));
            Column note = table.GetColumn("Note");
            Assert.Equal(new object[] { "Count description", ZenlelixType.Int4, "units", "Smp" },
                new object[] { table.GetColumn("Count").Description, table.GetColumn("Count").DataType, table.GetColumn("Count").Units, table.GetColumn("Count").Process });

            // A string column reads its fixed length and ends at the first NUL.
            var value = new ZenlelixMsg();
            // Note is eight characters long, so reading consumes all eight of "ab\0cdefg" but
            // returns "ab", and the ninth character X comes next.
            Array.ForEach("ab\0cdefgX".ToCharArray(), value.AppendAscii);
            value.Position = 0;
            Assert.Equal("ab", note.ReadDataValue(note.DataType, value));
            Assert.Equal('X', value.ReadAscii());

            // An unsigned 4-byte value past the signed range stays unsigned.
            var large = new ZenlelixMsg();
            // 3000000000 is above Int32.MaxValue, 2147483647; read as UInt4Lsf, it comes back as
            // that uint.
            large.AppendUInt4(3000000000);
            large.Position = 0;
            Assert.Equal(3000000000u, note.ReadDataValue(ZenlelixType.UInt4Lsf, large));
        }

        [Fact]
        public void Definitions_UpdateKnownColumns_AndACountPastTheMessageIsRefused()
        {
            // The plain form gives units, process and description in that order. Count takes the
            // new values, while Unknown, which the table lacks, adds no column, leaving RecNum,
            // TimeStamp and Count.
            Table table = Load(msg => AppendColumn(msg, "Count", ZenlelixType.Int4, new uint[0]), 1);
            var msg2 = new ZenlelixMsg();
            msg2.AppendInt4(2);
            foreach (string name in new[] { "Count", "Unknown" })
            {
                msg2.AppendUnicodeString(name);
                msg2.AppendUInt31((uint)ZenlelixType.Ieee4);
                msg2.AppendUInt31(7);
                msg2.AppendUnicodeString("V");
                msg2.AppendUnicodeString("Avg");
                msg2.AppendUnicodeString("new");
                msg2.AppendInt4(1);
                msg2.AppendUInt4(2);
            }
            msg2.Position = 0;
            table.LoadDefinitions(msg2, false);
            Assert.Equal(msg2.Length, msg2.Position);
            Column count = table.GetColumn("Count");
            Assert.Equal(new object[] { ZenlelixType.Ieee4, 7u, "V", "Avg", "new" }, new object[] { count.DataType, count.ModifyingCmd, count.Units, count.Process, count.Description });
            Assert.Equal(3, table.Columns.Count);

            // A dimension count that the rest of the message cannot hold.
            Assert.Throws<InvalidDataException>(() => Load(msg =>
            {
                // A column whose dimension count of 1000 has no indexes after it must raise
                // InvalidDataException rather than read beyond the message.
                Array.ForEach(new[] { "Big", "" }, msg.AppendUnicodeString);
                msg.AppendUInt4((uint)ZenlelixType.Ieee4);
                msg.AppendUInt4(0);
                Array.ForEach(new[] { "", "" }, msg.AppendUnicodeString);
                msg.AppendUInt4(1000);
            }, 1));
        }

        [Fact]
        public void TypeConverter_GroupsTheWireTypes()
        {
            // As in the DbType mapping, UInt4 widens to long, Int8 is a DateTime, and Unassigned
            // falls back to string; Int1 widens to int.
            var types = new Dictionary<ZenlelixType, (Type Type, SimpleType Simple)>
            {
                { ZenlelixType.AsciiZ, (typeof(string), SimpleType.String) },
                { ZenlelixType.Bool4, (typeof(bool), SimpleType.Boolean) },
                { ZenlelixType.Fs2, (typeof(float), SimpleType.Float) },
                { ZenlelixType.Ieee8Lsf, (typeof(double), SimpleType.Float) },
                { ZenlelixType.UInt2, (typeof(ushort), SimpleType.Integer) },
                { ZenlelixType.Int1, (typeof(int), SimpleType.Integer) },
                { ZenlelixType.UInt4, (typeof(long), SimpleType.Integer) },
                { ZenlelixType.Int8, (typeof(DateTime), SimpleType.DateTime) },
                { ZenlelixType.Unassigned, (typeof(string), SimpleType.String) },
            };
            foreach (var type in types)
            {
                Assert.Equal(type.Value.Type, ZenlelixTypeConverter.ToType(type.Key));
                Assert.Equal(type.Value.Simple, ZenlelixTypeConverter.ToSimpleType(type.Key));
            }
        }
    }
}
