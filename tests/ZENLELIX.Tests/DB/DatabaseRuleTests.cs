/*
 * Checks the rules the database jobs rest on, mostly with Database objects that are never
 * connected: column name mapping, type mapping per back end, archive base names, station table
 * order, and SQL text that must not change with the thread culture. Only the last theory reaches a
 * server, with a wrong password, to see the error event. That is why the class joins the Databases
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;
using ZENLELIX.DB;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;

namespace ZENLELIX.Tests.DB
{
    /// <summary>
    /// The rules the DB jobs rest on: name and type mapping, archive names, station tables and the
    /// connection error path.
    /// </summary>
    [Collection(TestDatabases.Collection)]
    public class DatabaseRuleTests
    {
        [Theory]
        [InlineData("Temp(1,2)", "Temp_1_2")]
        public void LnNameToDbName_ReplacesCharactersSqlCannotTake(string lnName, string dbName)
        {
            // "Temp(1,2)" must yield "Temp_1_2". MakeTable's column gets the same DbName, so
            // building a table applies this mapping.
            Assert.Equal(dbName, Column.LnNameToDbName(lnName));
            Assert.Equal(dbName, TestDatabases.MakeTable("S", "T", (lnName, ZenlelixType.Ieee4)).Columns[lnName].DbName);
        }

        [Theory]
        [InlineData(ZenlelixType.AsciiZ, DbType.String)]
        [InlineData(ZenlelixType.Bool4, DbType.Boolean)]
        [InlineData(ZenlelixType.Fs2, DbType.Single)]
        [InlineData(ZenlelixType.Ieee8Lsf, DbType.Double)]
        [InlineData(ZenlelixType.UInt2, DbType.UInt16)]
        [InlineData(ZenlelixType.Int4Lsf, DbType.Int32)]
        [InlineData(ZenlelixType.UInt4, DbType.Int64)]
        [InlineData(ZenlelixType.Int8, DbType.DateTime)]
        [InlineData(ZenlelixType.Unassigned, DbType.String)]
        public void ZenlelixTypeToDbType_FollowsTheToolsTypeGroups(ZenlelixType type, DbType dbType)
        {
            // Column.dbType must agree with the static mapping. UInt4 goes to Int64, which holds
            // every unsigned 32-bit value.
            Assert.Equal(dbType, Database.ZenlelixTypeToDbType(type));
            Assert.Equal(dbType, new Column { SourceType = type }.dbType);
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL, DbType.UInt16, "INT")]
        [InlineData(DatabaseKind.PostgreSQL, DbType.DateTime, "TIMESTAMP")]
        [InlineData(DatabaseKind.MySQL, DbType.UInt16, "SMALLINT UNSIGNED")]
        [InlineData(DatabaseKind.MySQL, DbType.Boolean, "BIT(1)")]
        [InlineData(DatabaseKind.Oracle, DbType.UInt16, "NUMBER(5,0)")]
        public void DbTypeToSQLString_MapsPerBackEnd(DatabaseKind kind, DbType dbType, string sql)
        {
            // The SQL type string is trimmed before comparing, so only its words count.
            Assert.Equal(sql, Database.CreateDatabase(kind).DbTypeToSQLString(dbType).Trim());
        }

        [Theory]
        [InlineData("Stn_Tbl_arch_arch2", "Stn_Tbl_arch")]
        [InlineData("Stn_Tbl", "Stn_Tbl")]
        public void GetBaseTableName_CutsAtTheLastArchiveSuffix(string name, string baseName)
        {
            // Only the last "_arch" suffix is cut, so "Stn_Tbl_arch_arch2" keeps its first one. A
            // name without the suffix is returned unchanged.
            Assert.Equal(baseName, new PostgreSQLDatabase().GetBaseTableName(name));
        }

        [Fact]
        public void StationTables_AreSortedAndFoundIgnoringCase()
        {
            var station = new Station { Name = "Stn" };
            Table hourly = station.GetTable("hourly", true);
            station.GetTable("Daily", true).InLoggerNet = true;
            station.expansionState = ExpansionState.Expanded;

            // GetTable finds "hourly" when asked for "Hourly", and Tables comes out sorted rather
            // than in insertion order.
            Assert.Same(hourly, station.GetTable("Hourly"));
            Assert.Equal(new[] { "Daily", "hourly" }, station.Tables.Select(t => t.LnName));
            // Only Daily was marked InLoggerNet, so RemoveDeletedTables drops hourly.
            station.RemoveDeletedTables();
            Assert.Equal(new[] { "Daily" }, station.Tables.Select(t => t.LnName));
        }

        [Fact]
        public void SqlText_KeepsItsFormWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, yet every insert must still contain "1.5"
                // and "2.25".
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Table table = TestDatabases.MakeTable("S", "T", ("A", ZenlelixType.Ieee4), ("B", ZenlelixType.Ieee8));
                var record = TestDatabases.MakeRecord(new DateTime(2024, 1, 2, 15, 4, 5), 1, 1.5f, 2.25);
                foreach (Database db in new Database[] { new PostgreSQLDatabase(), new SqlServerADODatabase(), new SQLServerCompactDatabase(), new OracleDatabase() })
                {
                    string insert = db.BuildInsertStatement(table, record);
                    Assert.True(insert.Contains("1.5") && insert.Contains("2.25"), insert);
                }
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                long time = Conversion.DateTimeToNanoSecondsSinceJan1990(new DateTime(2024, 1, 2, 15, 4, 5));
                // Under fr-FR the Oracle time text keeps an English month abbreviation and a
                // 12-hour clock, so 15:04:05 becomes 03.04.05 PM.
                Assert.Equal("'02-Jan-24 03.04.05.000000000 PM'", new SQLCreator(new OracleDatabase()).ZENLELIXTimeToString(time));
            }
            finally
            {
                // Restoring the culture keeps later tests on this thread from running under fr-FR.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // A single time stamp from SQL Server Compact is selected once, not wrapped again.
            string first = new SQLCreator(new SQLServerCompactDatabase()).GetDataFirst("T", new List<string> { "TmStamp" }, 1);
            Assert.StartsWith("SELECT TmStamp, DatePart(ms, t.TmStamp) * 1000000 as NANOSECONDS FROM (SELECT MIN(TmStamp)", first);
        }

        [Theory]
        [InlineData(DatabaseKind.PostgreSQL)]
        [InlineData(DatabaseKind.MySQL)]
        [InlineData(DatabaseKind.Oracle)]
        [InlineData(DatabaseKind.SQLServerCompact)]
        public void Connect_Failure_ReportsConnectionError(DatabaseKind kind)
        {
            Database db = Database.CreateDatabase(kind);
            // Oracle and SQL Server Compact get a loopback address, and the others use the test
            // data source. All of them get a wrong password.
            db.DataSource = kind == DatabaseKind.Oracle || kind == DatabaseKind.SQLServerCompact ? "127.0.0.1" : TestDatabases.DataSource(kind);
            db.Username = TestDatabases.User;
            db.Password = "wrong password";
            DBErrorEventArgs error = null;
            db.onError += (sender, e) => error = e;

            Assert.False(db.Connect());
            Assert.False(db.Connected);
            Assert.Equal(DBError.ConnectionError, error.Error);
        }
    }
}
