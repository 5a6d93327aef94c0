/*
 * Drives DllClass through the same unmanaged interface a native caller uses. Connection strings
 * and table names go in as NUL-terminated UTF-8 buffers, connections and queries come back as uint
 * handles, and results come back as TOB1 batches in unmanaged memory that are copied into managed
 * arrays. Each database test runs once against PostgreSQL and once against MySQL, and most first
 * rebuild a five-record table through the Database class. A query handle is read by calling
 * GetQueryResults until the status is no longer QUERY_OK and is then closed with
 * CloseQueryResults. FetchAll packages that sequence and strips each batch's TOB1 header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using alrera;
using Xunit;
using ZENLELIX.DB;
using Microsoft.Win32;
using ZENLELIX.Tests.DB;
using ZENLELIX.Tests.Tools;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;

namespace ZENLELIX.Tests.Alrera
{
    /// <summary>
    /// DllClass as the native caller calls it (UTF-8 NUL-terminated strings,
    /// handles, TOB1 bytes in unmanaged memory), on PostgreSQL and on MariaDB.
    /// </summary>
    [Collection(TestDatabases.Collection)]
    public unsafe class DllClassTests
    {
        /// <summary>
        /// Base time for every record and time bound: record i of CreateTable is stamped T0 plus i
        /// seconds, and Ns turns T0 plus n seconds into the query time form.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 1, 2, 3, 4, 5, 250);
        /// <summary>
        /// Database table name that CreateTable's station Alrera and table Tbl are expected to map
        /// to, as GetStationTableFromDBTablename checks.
        /// </summary>
        const string DbTable = "Alrera_Tbl";

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void ConnectIsStillConnectedDisconnect(DatabaseKind kind)
        {
            uint handle;
            Assert.Equal(DBStatus.DBSuccess, DllClass.Connect(out handle, Utf8(ConnectionString(kind, TestDatabases.Password))));
            // IsStillConnected answers 1 for a live handle and 0 once it is disconnected or was
            // never connected.
            Assert.Equal(1, DllClass.IsStillConnected(handle));

            Assert.Equal(DBStatus.DBSuccess, DllClass.Disconnect(handle));
            Assert.Equal(0, DllClass.IsStillConnected(handle));

            // Keys are matched in any letter case.
            Assert.Equal(DBStatus.DBSuccess, DllClass.Connect(out handle, Utf8("dbtype=" + (int)kind + ";data source=" + TestDatabases.DataSource(kind) + ";initial catalog=" + TestDatabases.Catalog +
                ";user id=" + TestDatabases.User + ";password=" + BlowFish.Instance.EncryptPassword(TestDatabases.Password))));
            Assert.Equal(DBStatus.DBSuccess, DllClass.Disconnect(handle));
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void LastErrorMessages_AfterWrongPasswordAndUnknownTable(DatabaseKind kind)
        {
            uint handle;
            // A failed Connect still sets the out handle, and the same message is expected from
            // both the global and the per-handle error getters.
            Assert.Equal(DBStatus.DBFailed, DllClass.Connect(out handle, Utf8(ConnectionString(kind, "wrong password"))));
            Assert.StartsWith("Error connecting to database", DllClass.GetString(DllClass.GetLastErrorMsg()));
            Assert.StartsWith("Error connecting to database", DllClass.GetString(DllClass.GetLastErrorMsgForConn(handle)));

            handle = Connect(kind);
            DBStatus error;
            // An unknown table makes the query call return QUERY_FAIL as its handle value instead
            // of a query handle, and the table name appears in the connection's error text.
            Assert.Equal((uint)DBQueryStatus.QUERY_FAIL, DllClass.GetDataFirst(handle, out error, Utf8("NoSuchTable"), Utf8(""), 10));
            Assert.Contains("NoSuchTable", DllClass.GetString(DllClass.GetLastErrorMsgForConn(handle)));
            DllClass.Disconnect(handle);
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void GetDataQueries_GiveTob1BatchesUntilDone(DatabaseKind kind)
        {
            Table dbTable = CreateTable(kind);
            // Records 7 and 6 share a time stamp; the higher record number is inserted first.
            using (Database db = TestDatabases.Connect(kind))
            {
                // Record 7 is inserted before record 6, so the expected order 1..7 below shows
                // that results are ordered by time stamp and then by record number, not by
                // insertion.
                db.InsertRecordList(dbTable, new uint[] { 7, 6 }.Select(i => TestDatabases.MakeRecord(T0.AddSeconds(6), i, "n" + i, 1.5f * i)).ToList());
            }
            uint handle = Connect(kind);
            // Initialised because the lambdas below capture it, and the compiler needs it
            // definitely assigned before that.
            DBStatus error = DBStatus.DBFailed;
            char* table = Utf8(DbTable);
            char* column = Utf8("AirTemp");
            // Worked bounds with records 1..5 at seconds 1..5: BetweenTime(t1, t4) expects 1,2,3,
            // and BeginEnd(t1, t5) expects 1..4, so the start time is included and the end time is
            // excluded.
            long t1 = Ns(1), t2 = Ns(2), t4 = Ns(4), t5 = Ns(5);
            // A new query on a connection closes the one before, so each is fetched in turn; a
            // record count of 0 asks for all records.
            var queries = new (string Name, Func<uint> Run, uint[] RecNums)[]
            {
                ("First", () => DllClass.GetDataFirst(handle, out error, table, column, 0), new uint[] { 1, 2, 3, 4, 5, 6, 7 }),
                ("Last", () => DllClass.GetDataLast(handle, out error, table, column, 3), new uint[] { 5, 6, 7 }),
                ("BetweenTime", () => DllClass.GetDataBetweenTime(handle, out error, table, column, t1, t4), new uint[] { 1, 2, 3 }),
                ("BeginEnd", () => DllClass.GetDataBeginEnd(handle, out error, table, column, t1, t5, 0), new uint[] { 1, 2, 3, 4 }),
                ("FromTime", () => DllClass.GetDataFromTime(handle, out error, table, column, t2, 0), new uint[] { 2, 3, 4, 5, 6, 7 }),
                ("TimeRecordNum", () => DllClass.GetDataTimeRecordNum(handle, out error, table, column, t2, 3, 0, true), new uint[] { 3, 4, 5, 6, 7 }),
            };

            foreach (var query in queries)
            {
                int batches;
                // Batch size 2 makes multi-batch reads happen; the seven records of First come
                // back as batches of 2, 2, 2 and 1.
                byte[] records = FetchAll(query.Run(), 2, out batches);
                // SECONDS, NANOSECONDS, RECORD and AirTemp: 16 bytes a record.
                uint[] recNums = Enumerable.Range(0, records.Length / 16).Select(i => BitConverter.ToUInt32(records, i * 16 + 8)).ToArray();
                Assert.True(query.RecNums.SequenceEqual(recNums), query.Name + ": " + string.Join(",", recNums));
                // Every record's AirTemp was written as 1.5 times its record number, so the first
                // record's value checks the float field as well as the order.
                Assert.Equal(1.5f * recNums[0], BitConverter.ToSingle(records, 12));
                Assert.Equal(DBStatus.DBSuccess, error);
            }
            // A column list of just RecNum gives SECONDS, NANOSECONDS and RECORD: 12 bytes a record.
            byte[] recNumOnly = FetchAll(DllClass.GetDataFirst(handle, out error, table, Utf8("RecNum"), 10), 10, out int recNumBatches);
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6, 7 }, Enumerable.Range(0, recNumOnly.Length / 12).Select(i => BitConverter.ToUInt32(recNumOnly, i * 12 + 8)));
            DllClass.Disconnect(handle);
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void TablesMetaDataColumnsCatalogsAndRecordCount(DatabaseKind kind)
        {
            CreateTable(kind);
            uint handle = Connect(kind);
            DBStatus error;
            int batches;

            // Table names come back as a list of ASCII(128) fields, which Strings splits.
            Assert.Contains(DbTable, Strings(FetchAll(DllClass.GetTables(handle, out error), 100, out batches)));
            Assert.Equal(DBStatus.DBSuccess, error);
            // Five ASCII(128) fields, then dataType, columnOrder (4 bytes each) and active (1 byte).
            byte[] meta = FetchAll(DllClass.GetMetaData(handle, out error, Utf8(DbTable)), 100, out batches);
            // Each meta record is 5 × 128 + 4 + 4 + 1 = 649 bytes, one for each of the four
            // columns.
            Assert.Equal(4 * 649, meta.Length);
            // The column name is read from the second 128-byte field of each meta record and
            // sorted, because the order of meta records is not asserted.
            Assert.Equal(new[] { "AirTemp", "Note", "RecNum", "TmStamp" }, Enumerable.Range(0, 4).Select(i => Strings(meta.Skip(i * 649 + 128).Take(128).ToArray())[0]).OrderBy(x => x));
            Assert.Equal(new[] { "Alrera", "Tbl" }, Strings(FetchAll(DllClass.GetStationTableFromDBTablename(handle, out error, Utf8(DbTable)), 100, out batches)));
            // The columns in table order, in batches of three, each column once.
            Assert.Equal(new[] { "TmStamp", "RecNum", "Note", "AirTemp" }, Strings(FetchAll(DllClass.GetColumns(handle, out error, Utf8(DbTable)), 3, out batches)));
            // Four columns with a batch size of 3 arrive as a batch of 3 and then a batch of 1, so
            // two batches.
            Assert.Equal(2, batches);
            // A call after the last batch reports finished with no results.
            uint columns = DllClass.GetColumns(handle, out error, Utf8(DbTable));
            DBQueryStatus status = DBQueryStatus.QUERY_OK;
            uint size;
            // Calls one and two return the two batches, and the third call is the one after the
            // last batch that must report QUERY_COMPLETE.
            for (int i = 0; i < 3; i++)
                DllClass.GetQueryResults(columns, 3, out status, out size);
            Assert.Equal(DBQueryStatus.QUERY_COMPLETE, status);
            DllClass.CloseQueryResults(columns);
            Assert.Contains(TestDatabases.Catalog, Strings(FetchAll(DllClass.GetInitialCatalog(handle, out error), 100, out batches)));
            // CreateTable inserted five records, while an unknown table gives 0 and DBCouldNotDoIt
            // rather than a failed query.
            Assert.Equal(5u, DllClass.GetNumRecordsInTable(handle, out error, Utf8(DbTable)));
            Assert.Equal(0u, DllClass.GetNumRecordsInTable(handle, out error, Utf8("NoSuchTable")));
            Assert.Equal(DBStatus.DBCouldNotDoIt, error);
            DllClass.Disconnect(handle);
        }

        /// <summary>
        /// Builds the two data-source lists that the test below asserts, running inside
        /// IsolatedRegistry so that it can write machine registry keys.
        /// </summary>
        public class DataSourcesRunner : IsolatedRegistry
        {
            /// <summary>
            /// The records (name:type) of GetSystemDataSources and GetSystemDataSourcesByType(PostgreSql)
            /// with a PostgreSQL and a MySQL DSN in the machine registry.
            /// </summary>
            public string[][] List()
            {
                // Two DSNs are registered under the ODBC data-source key, one with a PostgreSQL
                // driver name and one with a MySQL driver name.
                RegistryKey sources = Registry.LocalMachine.CreateSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources");
                sources.SetValue("zenlelix_pg", "PostgreSQL Unicode");
                sources.SetValue("zenlelix_my", "MySQL ODBC 8.0 Unicode Driver");
                DBStatus error;
                uint size;
                var lists = new List<string[]>();
                // The first pass lists all data sources, and the second lists only those of type
                // PostgreSql.
                foreach (bool byType in new[] { false, true })
                {
                    void* data = byType ? DllClass.GetSystemDataSourcesByType(out error, out size, DatabaseKind.PostgreSql) : DllClass.GetSystemDataSources(out error, out size);
                    Assert.Equal(DBStatus.DBSuccess, error);
                    byte[] bytes = Copy(data, size);
                    // The TOB1 header names the two fields of each record, and the data after the
                    // header is parsed here.
                    Assert.Contains("\"DataSourceNames\",\"DataSourceType\"", Encoding.UTF8.GetString(bytes));
                    // ASCII(128) name, then the type as a 4-byte number.
                    byte[] records = bytes.Skip(TestDatabases.Tob1HeaderLength(bytes)).ToArray();
                    // Each record is 132 bytes: the 128-byte name padded with NULs, then a 4-byte
                    // type number at offset 128.
                    lists.Add(Enumerable.Range(0, records.Length / 132).Select(i => Strings(records.Skip(i * 132).Take(128).ToArray())[0] + ":" + BitConverter.ToUInt32(records, i * 132 + 128)).ToArray());
                }
                return lists.ToArray();
            }
        }

        [Fact]
        public void SystemDataSources_ListPostgreSqlOdbcSourcesAsTob1()
        {
            string[][] lists = IsolatedRegistry.Run((DataSourcesRunner r) => r.List());
            // Both the unfiltered and the by-type list are expected to hold only the PostgreSQL
            // DSN, with type number 1; the MySQL DSN appears in neither.
            Assert.Equal(new[] { "zenlelix_pg:1" }, lists[0]);
            Assert.Equal(new[] { "zenlelix_pg:1" }, lists[1]);
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        public void LogToTob1File_WritesTheReturnedBatch(DatabaseKind kind)
        {
            CreateTable(kind);
            uint handle = Connect(kind);
            string file = Path.GetTempFileName();
            DBStatus error;
            DBQueryStatus status;
            uint size;
            int batches;
            // After a refused path the connection and the data-source list answer as before.
            Assert.Equal(DBStatus.DBFailed, DllClass.LogToTob1File(handle, Utf8("/no/such/folder/log.tob1")));
            Assert.Equal(5 * 16, FetchAll(DllClass.GetDataFirst(handle, out error, Utf8(DbTable), Utf8("AirTemp"), 10), 10, out batches).Length);
            DllClass.GetSystemDataSources(out error, out size);
            Assert.Equal(DBStatus.DBSuccess, error);

            // Once logging succeeds, the next batch that GetQueryResults returns is also written
            // to this file.
            Assert.Equal(DBStatus.DBSuccess, DllClass.LogToTob1File(handle, Utf8(file)));

            uint query = DllClass.GetDataFirst(handle, out error, Utf8(DbTable), Utf8("AirTemp"), 10);
            byte[] batch = Copy(DllClass.GetQueryResults(query, 10, out status, out size), size);
            // The file holds exactly the returned batch, header included: five records of 16 bytes
            // after the TOB1 header.
            Assert.Equal(batch, File.ReadAllBytes(file));
            Assert.Equal(5 * 16, batch.Length - TestDatabases.Tob1HeaderLength(batch));
            DllClass.CloseQueryResults(query);
            DllClass.Disconnect(handle);
            File.Delete(file);
        }

        [Theory]
        [InlineData("Data Source=127.0.0.1;User ID=zenlelix")]
        [InlineData("DBType=3;Data Source=/tmp/zenlelix.sdf")]
        public void Connect_WithoutUsableKindOrServer_Fails(string connectionString)
        {
            uint handle;
            Assert.Equal(DBStatus.DBFailed, DllClass.Connect(out handle, Utf8(connectionString)));
            Assert.Equal(0, DllClass.IsStillConnected(handle));
        }

        [Fact]
        public void UnknownHandles_GiveTheirStatusCodes()
        {
            // No test opens this many handles, so 999 is taken as one that was never issued.
            const uint unknown = 999;
            DBStatus error;
            DBQueryStatus status;
            uint size;

            // GetTables on an unknown connection returns 1 instead of a query handle, which is why
            // FetchAll treats values up to 1 as failure.
            Assert.Equal(1u, DllClass.GetTables(unknown, out error));
            Assert.Equal(DBStatus.DB_NO_CONNECTION, error);
            Assert.True(DllClass.GetQueryResults(unknown, 10, out status, out size) == null);
            Assert.Equal(DBQueryStatus.QueryError, status);
            Assert.Equal(DBStatus.DB_NOT_FOUND, DllClass.CloseQueryResults(unknown));
            Assert.Equal(DBStatus.DBNotConnected, DllClass.Disconnect(unknown));
            Assert.Equal(DBStatus.DBNotConnected, DllClass.LogToTob1File(unknown, Utf8("x")));
            Assert.Equal(DBStatus.DBNotConnected, DllClass.BackupDatabase(unknown, Utf8("x")));
            // The per-handle message for an unknown handle is this fixed text rather than a
            // database error.
            Assert.Equal("Invalid Connection Handle", DllClass.GetString(DllClass.GetLastErrorMsgForConn(unknown)));
        }

        [Fact]
        public void BackupAndRestore_OnlySqlServer()
        {
            uint handle = Connect(DatabaseKind.PostgreSQL);
            // On a PostgreSQL connection both backup and restore refuse with DBCouldNotDoIt, and
            // no file is written.
            Assert.Equal(DBStatus.DBCouldNotDoIt, DllClass.BackupDatabase(handle, Utf8("/tmp/zenlelix.bak")));
            Assert.Equal(DBStatus.DBCouldNotDoIt, DllClass.RestoreDatabase(handle, Utf8("/tmp/zenlelix.bak")));
            DllClass.Disconnect(handle);
        }

        static string ConnectionString(DatabaseKind kind, string password)
        {
            // Keys are written in mixed case here, while the first test sends them in lower case.
            // The password is passed in encrypted form, as a caller would store it.
            return "DBType=" + (int)kind + ";Data Source=" + TestDatabases.DataSource(kind) + ";Initial Catalog=" + TestDatabases.Catalog +
                   ";User ID=" + TestDatabases.User + ";Password=" + BlowFish.Instance.EncryptPassword(password);
        }

        static uint Connect(DatabaseKind kind)
        {
            uint handle;
            // A failed connect stops the test here rather than giving a bad handle to later calls.
            Assert.Equal(DBStatus.DBSuccess, DllClass.Connect(out handle, Utf8(ConnectionString(kind, TestDatabases.Password))));
            return handle;
        }

        /// <summary>
        /// Station Alrera, table Tbl (Note, AirTemp) with its meta records and five records a second apart.
        /// </summary>
        static Table CreateTable(DatabaseKind kind)
        {
            using (Database db = TestDatabases.Connect(kind))
            {
                // The meta tables and this table's meta records are written because GetMetaData,
                // GetColumns and the station/table lookup read them.
                Table table = TestDatabases.MakeTable("Alrera", "Tbl", ("Note", ZenlelixType.AsciiZ), ("AirTemp", ZenlelixType.Ieee4));
                // The table is dropped first so that each run starts from exactly five records,
                // whatever an earlier test inserted.
                TestDatabases.Drop(db, table.DbName);
                db.CreateMetaTables();
                db.CreateTable(table);
                db.WriteMetaTable(table, true);
                // Records 1..5, one second apart from T0 + 1 s, each with Note "n" + i and AirTemp
                // 1.5 × i.
                db.InsertRecordList(table, Enumerable.Range(1, 5).Select(i => TestDatabases.MakeRecord(T0.AddSeconds(i), (uint)i, "n" + i, 1.5f * i)).ToList());
                return table;
            }
        }

        static long Ns(int seconds)
        {
            // Converted with the same Conversion routine the tests use for query bounds, so a
            // bound equal to a record's time stamp matches it exactly.
            return Conversion.DateTimeToNanoSecondsSinceJan1990(T0.AddSeconds(seconds));
        }

        /// <summary>
        /// A NUL-terminated UTF-8 string in unmanaged memory, as the native caller passes it.
        /// </summary>
        static char* Utf8(string text)
        {
            // The trailing NUL marks where the string ends for the callee, which reads up to that
            // byte.
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
            IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, memory, bytes.Length);
            // Returned as char* only because that is the parameter type DllClass takes; the buffer
            // holds UTF-8 bytes, not UTF-16 characters.
            return (char*)memory;
        }

        static byte[] Copy(void* data, uint size)
        {
            var bytes = new byte[size];
            // Copies exactly the byte count that the call reported in size, so the caller must
            // pass the size from the same call that returned data.
            Marshal.Copy((IntPtr)data, bytes, 0, (int)size);
            return bytes;
        }

        /// <summary>
        /// Fetches a query's results in batches until a batch is not busy, closes the query and
        /// returns the record bytes of all batches.
        /// </summary>
        static byte[] FetchAll(uint query, int batchSize, out int batches)
        {
            // Query handles 0 and 1 are the failure returns, as with QUERY_FAIL or an unknown
            // connection, so a real query must be above 1.
            Assert.True(query > 1, "query failed: " + query);
            var records = new List<byte>();
            DBQueryStatus status;
            batches = 0;
            do
            {
                uint size;
                // Every batch, including the last, carries its own TOB1 header, which is skipped
                // so that only record bytes are joined.
                byte[] bytes = Copy(DllClass.GetQueryResults(query, batchSize, out status, out size), size);
                records.AddRange(bytes.Skip(TestDatabases.Tob1HeaderLength(bytes)));
                batches++;
            }
            while (status == DBQueryStatus.QUERY_OK);
            // Closing a query that is still open is expected to answer DB_REMOVED, while an
            // unknown handle answers DB_NOT_FOUND.
            Assert.Equal(DBStatus.DB_REMOVED, DllClass.CloseQueryResults(query));
            return records.ToArray();
        }

        /// <summary>
        /// The ASCII(128) values of a list or text-only result, in order.
        /// </summary>
        static string[] Strings(byte[] records)
        {
            // Each value fills a fixed 128-byte field padded with NUL bytes, so the padding is
            // trimmed; any trailing partial field is ignored.
            return Enumerable.Range(0, records.Length / 128).Select(i => Encoding.UTF8.GetString(records, i * 128, 128).TrimEnd('\0')).ToArray();
        }
    }
}
