/*
 * Runs each Database job against live PostgreSQL and MariaDB-over-ODBC servers, and every theory
 * runs once per DatabaseKind. A test connects through TestDatabases.Connect and drops whatever
 * tables an earlier run left behind. It then builds a Table with MakeTable the way the program
 * builds one, drives the job, and reads the stored rows back with Rows. All tests share one
 * catalog and the same meta tables, so the class sits in the Databases collection, whose runs
 * never overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using ZENLELIX.DB;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;
using Record = ZENLELIX.Tools.Record;
using static ZENLELIX.Tests.DB.TestDatabases;

namespace ZENLELIX.Tests.DB
{
    /// <summary>
    /// One test per ZENLELIX.DB job, each on PostgreSQL and on MariaDB over ODBC.
    /// </summary>
    [Collection(TestDatabases.Collection)]
    public class DatabaseJobTests
    {
        /// <summary>
        /// The 250 ms part lets tests check that fractional seconds survive storage and show up as
        /// 250000000 in the TOB1 nanosecond field.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 1, 2, 3, 4, 5, 250);

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void BackEndFromXml_KeepsSettingsWithEncryptedPassword(DatabaseKind kind)
        {
            Database db = Create(kind);
            // With Remember set, the password element is compared below to BlowFish's encryption
            // of the plain password rather than to the password itself.
            db.Remember = true;
            var element = new XElement("database");
            db.ToXML(element);

            Assert.Equal(BlowFish.Instance.EncryptPassword(Password), element.Element("password").Value);
            Database copy = Database.CreateFromXML(element);
            Assert.Equal(kind, copy.DbKind);
            Assert.True(copy.SameAs(db, true, true, true, true));
            // Connecting succeeds only if CreateFromXML turned the encrypted password back into
            // one the server accepts. There is no using block here, so the copy is disconnected by
            // hand.
            Assert.True(copy.Connect());
            copy.Disconnect();
        }

        [Fact]
        public void LNServerAndOdbcDataSource_RoundTripThroughXml()
        {
            var server = new LNServer { HostAndPort = "loggerhost:7000", Username = "admin", Password = "pw", Remember = true };
            var element = new XElement("lnserver");
            server.ToXML(element);
            var back = new LNServer();
            back.FromXML(element);

            // The stored password must differ from "pw" while FromXML restores "pw", so reading
            // undoes the encryption.
            Assert.NotEqual("pw", element.Element("password").Value);
            Assert.Equal("loggerhost:7000", back.HostAndPort);
            Assert.Equal("pw", back.Password);

            var source = new ODBCDataSource("zenlelix_mariadb", "MySQL ODBC 8.0 Unicode Driver");
            element = new XElement("odbc_data_source");
            source.ToXML(element);
            var sourceBack = new ODBCDataSource();
            sourceBack.FromXML(element);
            Assert.Equal(DatabaseKind.MySQL, sourceBack.DBType);
            // source and sourceBack are separate objects, so this holds only if == compares their
            // contents.
            Assert.True(source == sourceBack);
        }

        /// <summary>
        /// Record 1 is inserted in a transaction that is aborted and record 2 in one that is
        /// committed, so only RecNum 2 may be read back.
        /// </summary>
        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void Transactions_CommitKeepsAndAbortDropsRecords(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                Table table = MakeTable("Transactions", "Tbl");
                Drop(db, table.DbName);
                db.CreateTable(table);

                db.StartTransaction();
                db.InsertRecord(table, MakeRecord(T0, 1));
                db.AbortTransaction();
                db.StartTransaction();
                db.InsertRecord(table, MakeRecord(T0, 2));
                db.CommitTransaction();

                Assert.Equal(new[] { 2L }, Rows(db, table.DbName).Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["RecNum"])));
                // Disconnecting inside the using block lets the test see both Connected and
                // ConnState report the closed connection before disposal.
                db.Disconnect();
                Assert.False(db.Connected);
                Assert.Equal(ConnectionState.Closed, db.ConnState);
            }
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void MetaTables_WriteReadDeactivateRemove(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                // All three meta tables are dropped so that CreateMetaTables starts them empty and
                // the counts below see only this test's records.
                Drop(db, Database.ColumnMeta, Database.TableMeta, Database.StationMeta);
                db.CreateMetaTables();
                // MakeTable adds TmStamp and RecNum ahead of AirTemp, so three active column
                // records are expected.
                Table table = MakeTable("Meta", "Tbl", ("AirTemp", ZenlelixType.Ieee4));

                db.WriteMetaTable(table, true);
                Assert.Equal(3, db.GetMetaTableActiveDataSet(table).Tables[0].Rows.Count);
                string station, lnTable;
                // Both lookups must map the database table name back to the station "Meta" and
                // table "Tbl" given to MakeTable.
                db.GetLNStationAndTableName(table.DbName, out station, out lnTable);
                Assert.Equal("Meta.Tbl", station + "." + lnTable);
                DataRow names = db.GetDataSetSQL(new SQLCreator(db).GetStationTableFromDBTablename(table.DbName)).Tables[0].Rows[0];
                Assert.Equal(new object[] { "Meta", "Tbl" }, names.ItemArray);

                // With Collect cleared, rewriting the meta record makes GetMetaDbTables with false
                // list this table. The Table object's own columns then report Inactive.
                table.Collect = false;
                db.WriteMetaTable(table, false);
                var inactive = new Dictionary<string, int>();
                db.GetMetaDbTables(inactive, false);
                Assert.Equal(new[] { table.DbName }, inactive.Keys);
                Assert.Equal(MetaTableState.Inactive, table.Columns[0].MetaTableState);

                // Column records go first, then table records, then station records left without a
                // table. Afterwards no meta table is listed and StationMeta holds zero rows.
                db.RemoveColumnMetaRecords(inactive);
                db.RemoveTableMetaRecords(inactive);
                db.RemoveOrphanedStationMeta();
                var left = new List<string>();
                db.GetMetaDbTables(left);
                Assert.Empty(left);
                Assert.Equal(0, Convert.ToInt32(db.GetScalarSQL(new SQLCreator(db).GetNumRecordsInTable(Database.StationMeta))));
            }
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void Schema_CompareAlterAndArchive(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                db.CreateMetaTables();
                // Four data columns plus TmStamp and RecNum make six columns, so six distinct
                // columnOrder values are expected.
                Table table = MakeTable("Schema", "Tbl", ("AirTemp", ZenlelixType.Ieee4), ("Count", ZenlelixType.UInt2), ("Old", ZenlelixType.Int4), ("Old2", ZenlelixType.Int4));
                // The archive names are dropped too, so GetArchiveName starts again at _arch1.
                Drop(db, table.DbName, table.DbName + "_arch1", table.DbName + "_arch2");
                db.CreateTable(table);
                db.WriteMetaTable(table, true);
                // Each column's meta record has its own place in the column order.
                var orders = db.GetDataSet(Database.ColumnMeta).Tables[0].Select().Where(r => Convert.ToInt32(r[Database.TableID]) == table.DbId).Select(r => Convert.ToInt64(r["columnOrder"]));
                Assert.Equal(6, orders.Distinct().Count());
                var missing = new List<Column>();
                var extra = new List<Column>();

                Assert.True(db.TableExists(table.DbName));
                // A table just created from the same Table matches it exactly: nothing is missing,
                // nothing is extra, and there is no conflict.
                Assert.True(db.CompareTableToDbTable(table, ref missing, ref extra));
                Assert.Empty(missing);
                Assert.Empty(extra);
                Assert.False(table.HasConflict());

                var added = new Column { LnName = "New", DbName = "New", SourceType = ZenlelixType.Ieee8, InLoggerNet = true };
                // The database gains New and loses Old and Old2, but the Table object is left as
                // it was. So missing gets the Table's columns absent from the database, and extra
                // gets the database columns absent from the Table.
                db.AlterTable(table, new List<Column> { added }, new List<Column> { table.Columns["Old"], table.Columns["Old2"] });
                // AirTemp was created as a float column, so declaring it Ascii makes the types
                // differ and sets dbTypeDiff.
                table.Columns["AirTemp"].SourceType = ZenlelixType.Ascii;
                db.CompareTableToDbTable(table, ref missing, ref extra);
                Assert.Equal(new[] { "Old", "Old2" }, missing.Select(c => c.DbName));
                Assert.Equal(new[] { "New" }, extra.Select(c => c.DbName));
                Assert.Equal(ColumnConflict.dbTypeDiff, table.Columns["AirTemp"].Conflict);

                // Archiving moves the table to the next free name, after which the following name
                // becomes _arch2. The meta records follow the move, so the archived name is listed
                // as inactive.
                Assert.Equal(table.DbName + "_arch1", db.GetArchiveName(table.DbName));
                db.ArchiveTable(table);
                Assert.False(db.TableExists(table.DbName));
                Assert.True(db.TableExists(table.DbName + "_arch1"));
                Assert.Equal(table.DbName + "_arch2", db.GetArchiveName(table.DbName));
                var inactive = new Dictionary<string, int>();
                db.GetMetaDbTables(inactive, false);
                Assert.Contains(table.DbName + "_arch1", inactive.Keys);
            }
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void Records_SingleAndBatchInsertsWithDuplicates(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                Table table = MakeTable("Records", "Tbl", ("AirTemp", ZenlelixType.Ieee4), ("Count", ZenlelixType.UInt2), ("Note", ZenlelixType.Ascii));
                Drop(db, table.DbName);
                db.CreateTable(table);

                // 40000 is past the signed 16-bit range, and "it's" holds a quote; both must reach
                // their columns intact.
                db.InsertRecord(table, MakeRecord(T0, 1, 1.5f, (ushort)40000, "it's"));
                // Range(2, 4) gives RecNum 2 to 5 at T0 plus 2 to 5 minutes. Record 5, for
                // example, has AirTemp 2.5, Count 60005 and Note "n5".
                var batch = Enumerable.Range(2, 4).Select(i => MakeRecord(T0.AddMinutes(i), (uint)i, 0.5f * i, (ushort)(60000 + i), "n" + i)).ToList();
                Assert.True(db.InsertRecordList(table, batch));
                // Missing values are stored as NULL, one at a time and in a batch.
                db.InsertRecord(table, MakeRecord(T0.AddMinutes(6), 6, 1f, (ushort)1, null));
                Assert.True(db.InsertRecordList(table, new List<Record> { MakeRecord(T0.AddMinutes(7), 7, 1f, null, null) }));

                Assert.Equal(T0.AddMinutes(7), table.LastTimeStamp);
                Assert.Equal(7, table.LastRecNum);
                // Rows come back newest first. Index 0 is RecNum 7 (Count NULL), 1 is RecNum 6
                // (Note NULL), 2 is RecNum 5, and 6 is RecNum 1 at T0.
                DataTable rows = Rows(db, table.DbName);
                Assert.Equal(7, rows.Rows.Count);
                Assert.Equal(new object[] { 60005, "n5", 2.5f }, new object[] { Convert.ToInt32(rows.Rows[2]["Count"]), rows.Rows[2]["Note"], Convert.ToSingle(rows.Rows[2]["AirTemp"]) });
                Assert.Equal(new object[] { 40000, "it's", T0 }, new object[] { Convert.ToInt32(rows.Rows[6]["Count"]), rows.Rows[6]["Note"], rows.Rows[6]["TmStamp"] });
                Assert.Equal(new[] { DBNull.Value, DBNull.Value }, new[] { rows.Rows[0]["Count"], rows.Rows[1]["Note"] });

                // PostgreSQL reports a duplicate key; MySQL inserts with INSERT IGNORE and skips it.
                Record duplicate = MakeRecord(T0, 1, 9f, (ushort)1, "dup");
                if (kind == DatabaseKind.PostgreSQL)
                    Assert.Throws<DuplicateRecordException>(() => db.InsertRecord(table, duplicate));
                else
                    db.InsertRecord(table, duplicate);
                // Either way the stored RecNum 1 still has Note "it's", so the duplicate never
                // overwrites it.
                Assert.Equal("it's", Rows(db, table.DbName).Rows[6]["Note"]);
            }
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void StartConditionsPermissionsDatabasesAndTables(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                Table table = MakeTable("Start", "Tbl");
                Drop(db, table.DbName, "test_table_creation");
                db.CreateTable(table);
                db.GetStartConditions(table);
                // An empty table gives DateTime.MinValue and -1. After records 7 and 8, the start
                // conditions name the newest: record 8 at T0 plus one second.
                Assert.Equal(DateTime.MinValue, table.StartAdviseTimeStamp);
                Assert.Equal(-1, table.StartAdviseRecNum);

                db.InsertRecordList(table, new List<Record> { MakeRecord(T0, 7), MakeRecord(T0.AddSeconds(1), 8) });
                db.GetStartConditions(table);
                Assert.Equal(T0.AddSeconds(1), table.StartAdviseTimeStamp);
                Assert.Equal(8, table.StartAdviseRecNum);

                db.TestPermissions();
                // test_table_creation is dropped beforehand and must not exist afterwards, so
                // TestPermissions leaves no table behind.
                Assert.False(db.TableExists("test_table_creation"));
                Assert.Contains(Catalog, db.GetDatabases());
                var tables = new List<string>();
                Assert.True(db.GetTables(tables));
                Assert.Contains(table.DbName, tables);
            }
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void Query_GivesTob1BatchesUntilFinished(DatabaseKind kind)
        {
            using (Database db = Connect(kind))
            {
                Table table = MakeTable("Query", "Tbl", ("AirTemp", ZenlelixType.Ieee4));
                Drop(db, table.DbName);
                db.CreateTable(table);
                // Five records: RecNum 1 to 5 at T0 plus 1 to 5 seconds, with AirTemp 1.5 times
                // RecNum.
                db.InsertRecordList(table, Enumerable.Range(1, 5).Select(i => MakeRecord(T0.AddSeconds(i), (uint)i, 1.5f * i)).ToList());
                var instance = new DBConnectionInstance(db);

                using (var query = new DBQuery(instance, instance.QueryCreator.GetDataFirst(table.DbName, new List<string> { "AirTemp" }, 10)))
                {
                    Assert.True(query.ExecuteQuery(), instance.LastError);
                    MemoryStream stream;
                    // Each record after the header takes 16 bytes: seconds, nanoseconds and record
                    // number as four-byte integers, then AirTemp as a four-byte float. The first
                    // batch holds three records and reports busy.
                    Assert.Equal(DBQueryStatus.dbQueryBusy, query.GetTob1Data(3, out stream));
                    byte[] bytes = stream.ToArray();
                    int headerLength = Tob1HeaderLength(bytes);
                    Assert.Contains("\"SECONDS\",\"NANOSECONDS\",\"RECORD\",\"AirTemp\"", Encoding.UTF8.GetString(bytes, 0, headerLength));
                    Assert.Equal(3 * 16, bytes.Length - headerLength);
                    // The seconds field is the time in nanoseconds since 1990, cut to whole
                    // seconds. The 250 ms of T0 goes into the nanosecond field as 250000000.
                    uint seconds = (uint)(Conversion.DateTimeToNanoSecondsSinceJan1990(T0.AddSeconds(1)) / 1000000000);
                    Assert.Equal(new object[] { seconds, 250000000u, 1u, 1.5f },
                        new object[] { BitConverter.ToUInt32(bytes, headerLength), BitConverter.ToUInt32(bytes, headerLength + 4), BitConverter.ToUInt32(bytes, headerLength + 8), BitConverter.ToSingle(bytes, headerLength + 12) });

                    // The second call returns the last two records, again after a header, and
                    // reports finished.
                    Assert.Equal(DBQueryStatus.dbQueryFinished, query.GetTob1Data(3, out stream));
                    Assert.Equal(2 * 16, stream.Length - headerLength);
                }
                // Starting at record 4 with true returns records 4 and 5.
                string fromRecord = instance.QueryCreator.GetDataFromRecNumber(table.DbName, new List<string>(), 4, true);
                Assert.Equal(2, db.GetDataSetSQL(fromRecord).Tables[0].Rows.Count);
                Assert.Equal(2, db.GetDataSetSQL(instance.QueryCreator.GetDataFromFirstTime(table.DbName, new List<string>(), 2)).Tables[0].Rows.Count);
                // Dispose leaves LastErrorUnmanaged at IntPtr.Zero even though LastError was set
                // just before.
                instance.LastError = "error";
                instance.Dispose();
                Assert.Equal(IntPtr.Zero, instance.LastErrorUnmanaged);
            }
        }
    }
}
