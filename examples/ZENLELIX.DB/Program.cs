/*
 * Walks one table through the database layer from start to finish. It picks a database kind from
 * the first argument, fills the connection settings from the remaining arguments or from defaults,
 * and connects. It then makes sure the meta tables and an hourly table with timestamp, record
 * number and AirTemp columns exist, asks the database where the stored data ends, appends three
 * hourly records after that point and prints the newest rows. The in-memory Table is the shared
 * state: GetStartConditions fills its StartAdvise fields, which the record loop reads, and the
 * insert and the read-back both address the table through its DbName. A failed Connect ends the
 * run with exit code 1; otherwise it ends with 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;

namespace ZENLELIX.DB.Example
{
    /// <summary>
    /// Creates the meta tables and a data table, inserts three records after the last one stored
    /// and reads the newest records back.
    /// Usage: ZENLELIX.DB.Example.exe [PostgreSQL|MySQL] [data source] [catalog] [user] [password]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Enum.Parse is called with ignoreCase true, so "mysql" also selects MySQL; a name
            // that is not in DatabaseKind throws ArgumentException and ends the program before
            // anything connects.
            DatabaseKind kind = args.Length > 0 ? (DatabaseKind)Enum.Parse(typeof(DatabaseKind), args[0], true) : DatabaseKind.PostgreSQL;
            Database db = Database.CreateDatabase(kind);
            db.DataSource = Arg(args, 1, kind == DatabaseKind.PostgreSQL ? "127.0.0.1:5432" : "zenlelix_mariadb");
            // InitialCatalog is set only through these two concrete classes, so for any other kind
            // the catalog argument is ignored.
            if (db is PostgreSQLDatabase)
                ((PostgreSQLDatabase)db).InitialCatalog = Arg(args, 2, "zenlelix_test");
            else if (db is MySqlOdbcDatabase)
                ((MySqlOdbcDatabase)db).InitialCatalog = Arg(args, 2, "zenlelix_test");
            db.Username = Arg(args, 3, "zenlelix");
            db.Password = Arg(args, 4, "zenlelix");
            // The handler is attached before Connect, so the reason for a failed connection is
            // printed before the program returns 1.
            db.onError += (sender, e) => Console.Error.WriteLine(e.Error + ": " + e.Msg);
            if (!db.Connect())
                return 1;

            db.CreateMetaTables();
            Table table = new Station { Name = "Example", InLoggerNet = true }.GetTable("Hourly", true);
            table.Collect = true;
            table.InLoggerNet = true;
            // Each record below adds its values in this same column order: timestamp, record
            // number, then AirTemp.
            table.TimeStampColumn = AddColumn(table, Table.TIMESTAMP, ZenlelixType.Int8);
            table.RecNumColumn = AddColumn(table, Table.RECNUM, ZenlelixType.UInt4);
            AddColumn(table, "AirTemp", ZenlelixType.Ieee4);
            // The table is created only when it is missing, so a second run keeps the earlier rows
            // and appends after them.
            if (!db.TableExists(table.DbName))
                db.CreateTable(table);
            db.WriteMetaTable(table, true);

            db.GetStartConditions(table);
            // A negative StartAdviseRecNum is taken to mean that nothing is stored yet, so the
            // records start from midnight today. Otherwise they continue from the stored time: if
            // record 5 was stored at 02:00, the new records are 6, 7 and 8 at 03:00, 04:00 and
            // 05:00.
            DateTime last = table.StartAdviseRecNum < 0 ? DateTime.Today : table.StartAdviseTimeStamp;
            var records = new List<Record>();
            for (int i = 1; i <= 3; i++)
            {
                // Math.Max turns a negative start into 0, so an empty table gets record numbers 1,
                // 2 and 3.
                var record = new Record { TimeStamp = last.AddHours(i), RecNum = (uint)(Math.Max(0, table.StartAdviseRecNum) + i) };
                record.AddValue(record.TimeStamp);
                record.AddValue(record.RecNum);
                // i / 4f is float division, giving AirTemp values of 20.25, 20.5 and 20.75.
                record.AddValue(20f + i / 4f);
                records.Add(record);
            }
            db.InsertRecordList(table, records);

            Console.WriteLine(table.DbName + " (" + db.GetSimpleName() + "), newest first:");
            // Only the first DataTable of the returned set is printed, one line per row, with the
            // fields joined by two spaces.
            foreach (DataRow row in db.GetOrderedDataSet(table.DbName, 5).Tables[0].Rows)
                Console.WriteLine("  " + string.Join("  ", row.ItemArray));
            db.Disconnect();
            return 0;
        }

        static string Arg(string[] args, int index, string fallback)
        {
            // A missing argument gives the fallback, but an empty-string argument is used as it
            // stands.
            return args.Length > index ? args[index] : fallback;
        }

        static Column AddColumn(Table table, string name, ZenlelixType type)
        {
            // The Column that GetColumn returns is changed in place and handed back, which lets
            // Main store the timestamp and record-number columns on the table.
            Column column = table.GetColumn(name, true);
            column.SourceType = type;
            column.InLoggerNet = true;
            return column;
        }
    }
}
