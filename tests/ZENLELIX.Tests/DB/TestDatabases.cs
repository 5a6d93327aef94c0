/*
 * Supplies the connection settings, factories and builders the database tests share. Settings come
 * from environment variables, with loopback defaults. Create builds a Database without connecting,
 * Connect also connects and fails the test with the server's message, and Drop clears tables an
 * earlier run left. MakeTable and MakeRecord produce a Table and Records with matching column and
 * value order: TmStamp, then RecNum, then the given columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;
using ZENLELIX.DB;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;
using Record = ZENLELIX.Tools.Record;

namespace ZENLELIX.Tests.DB
{
    /// <summary>
    /// The PostgreSQL and MariaDB (ODBC DSN, found through ODBCINI) that .ci/run sets up on
    /// loopback; the environment variables below can point the tests elsewhere.
    /// </summary>
    public static class TestDatabases
    {
        public const string Collection = "Databases";

        static TestDatabases()
        {
            // Without ODBCINI the DSN file is the one .ci/run writes, found above the test assembly.
            if (Environment.GetEnvironmentVariable("ODBCINI") != null)
                return;
            // Walks from the test assembly's folder up through each parent and stops at the first
            // one that holds .ci/odbc.ini. If none does, ODBCINI stays unset.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, ".ci", "odbc.ini")))
                {
                    Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(dir.FullName, ".ci", "odbc.ini"));
                    return;
                }
        }

        static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static string User { get { return Setting("ZENLELIX_DB_USER", "zenlelix"); } }
        public static string Password { get { return Setting("ZENLELIX_DB_PASSWORD", "zenlelix"); } }
        public static string Catalog { get { return Setting("ZENLELIX_DB_NAME", "zenlelix_test"); } }

        public static string DataSource(DatabaseKind kind)
        {
            // Every kind other than PostgreSQL is given the ODBC DSN.
            return kind == DatabaseKind.PostgreSQL ? Setting("ZENLELIX_PG_DATASOURCE", "127.0.0.1:5432") : Setting("ZENLELIX_ODBC_DSN", "zenlelix_mariadb");
        }

        public static Database Create(DatabaseKind kind)
        {
            Database db = Database.CreateDatabase(kind);
            db.DataSource = DataSource(kind);
            db.Username = User;
            db.Password = Password;
            // Create serves the two kinds the job tests use; any kind other than PostgreSQL takes
            // the MySqlOdbcDatabase cast.
            if (db is PostgreSQLDatabase)
                ((PostgreSQLDatabase)db).InitialCatalog = Catalog;
            else
                ((MySqlOdbcDatabase)db).InitialCatalog = Catalog;
            return db;
        }

        public static Database Connect(DatabaseKind kind)
        {
            Database db = Create(kind);
            string error = null;
            // Capturing the error message lets a failed Connect report the reason in the
            // assertion.
            db.onError += (sender, e) => error = e.Msg;
            Assert.True(db.Connect(), error);
            return db;
        }

        public static void Drop(Database db, params string[] tables)
        {
            // Names that do not exist are skipped, so Drop can be called before any table was ever
            // created.
            foreach (string table in tables)
                if (db.TableExists(table))
                    db.DeleteTable(table);
        }

        /// <summary>
        /// A collected table with TmStamp, RecNum and the given columns, built as the program builds
        /// it from a station's table definition.
        /// </summary>
        public static Table MakeTable(string station, string name, params (string Name, ZenlelixType Type)[] columns)
        {
            Table table = new Station { Name = station, InLoggerNet = true }.GetTable(name, true);
            table.Collect = true;
            table.InLoggerNet = true;
            // TmStamp and RecNum are added first, so they take the first two column places ahead
            // of the given columns.
            table.TimeStampColumn = AddColumn(table, Table.TIMESTAMP, ZenlelixType.Int8);
            table.RecNumColumn = AddColumn(table, Table.RECNUM, ZenlelixType.UInt4);
            foreach (var column in columns)
                AddColumn(table, column.Name, column.Type);
            return table;
        }

        static Column AddColumn(Table table, string name, ZenlelixType type)
        {
            Column column = table.GetColumn(name, true);
            column.SourceType = type;
            column.InLoggerNet = true;
            return column;
        }

        public static Record MakeRecord(DateTime timeStamp, uint recNum, params object[] values)
        {
            var record = new Record { TimeStamp = timeStamp, RecNum = recNum };
            // The time stamp and record number are also added as the first two values, matching
            // MakeTable's column order.
            record.AddValue(timeStamp);
            record.AddValue(recNum);
            foreach (object value in values)
                record.AddValue(value);
            return record;
        }

        public static DataTable Rows(Database db, string table)
        {
            return db.GetOrderedDataSet(table, 1000).Tables[0];
        }

        /// <summary>
        /// The TOB1 header is five text lines; the records follow.
        /// </summary>
        public static int Tob1HeaderLength(byte[] bytes)
        {
            // Each pass finds the next newline after the previous one. After five passes, index is
            // the fifth newline, and index + 1 is the first record byte.
            int index = -1;
            for (int line = 0; line < 5; line++)
                index = Array.IndexOf(bytes, (byte)'\n', index + 1);
            return index + 1;
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test
    /// collection.
    /// </summary>
    [CollectionDefinition(TestDatabases.Collection, DisableParallelization = true)]
    public class DatabaseCollection
    {
    }
}
