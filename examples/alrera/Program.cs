/*
 * Acts as a native host of the DllClass entry points. Arguments become NUL-terminated UTF-8
 * buffers in unmanaged memory, each call returns a handle or a pointer with a size, and the
 * results are copied into managed byte arrays. After Connect yields a connection handle, GetTables
 * gives a query whose single fetch holds the table names. GetDataLast opens a query on the newest
 * records, which is read with repeated GetQueryResults calls until the status is no longer
 * QUERY_OK. Every result begins with a five-line text header: HeaderLength finds where the binary
 * part starts, and RecordSize turns the type line into a record length so records can be counted.
 * Queries are closed before the connection.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ZENLELIX.DB;

namespace alrera.Example
{
    /// <summary>
    /// Does the native host's part: connects with a Key=value connection string, lists the tables,
    /// reads a table's newest records in TOB1 batches and disconnects. Strings go in as UTF-8
    /// NUL-terminated bytes and results come back in unmanaged memory, as for a native caller.
    /// Usage: alrera.Example.exe "DBType=..;Data Source=..;Initial Catalog=..;User ID=..;Password=hex" table [columns] [records]
    /// </summary>
    static unsafe class Program
    {
        static int Main(string[] args)
        {
            // Missing arguments end with code 2, which keeps usage errors apart from the code 1
            // used for database errors.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: alrera.Example.exe \"<connection string>\" <table> [columns] [records]");
                return 2;
            }
            uint connection;
            if (DllClass.Connect(out connection, Utf8(args[0])) != DBStatus.DBSuccess)
            {
                Console.Error.WriteLine(DllClass.GetString(DllClass.GetLastErrorMsg()));
                return 1;
            }
            DBStatus error;
            byte[] tables = Fetch(DllClass.GetTables(connection, out error));
            // After the header, the table list is a run of fixed Tob1AsciiSize-byte fields, each
            // padded with NUL bytes, hence the TrimEnd. Integer division drops any trailing
            // partial field.
            int header = HeaderLength(tables);
            Console.WriteLine("Tables: " + string.Join(", ", Enumerable.Range(0, (tables.Length - header) / DBQuery.Tob1AsciiSize)
                .Select(i => Encoding.UTF8.GetString(tables, header + i * DBQuery.Tob1AsciiSize, DBQuery.Tob1AsciiSize).TrimEnd('\0'))));

            // The column list defaults to "*" and the record count to 10 when they are not given;
            // a non-numeric count throws from int.Parse.
            uint query = DllClass.GetDataLast(connection, out error, Utf8(args[1]), Utf8(args.Length > 2 ? args[2] : "*"), args.Length > 3 ? int.Parse(args[3]) : 10);
            // Any query handle of 1 or below is treated as a failure, and the connection's own
            // error message is printed.
            if (query <= 1)
            {
                Console.Error.WriteLine(DllClass.GetString(DllClass.GetLastErrorMsgForConn(connection)));
                return 1;
            }
            DBQueryStatus status;
            int records = 0, batches = 0;
            do
            {
                uint size;
                byte[] batch = Copy(DllClass.GetQueryResults(query, 4, out status, out size), size);
                header = HeaderLength(batch);
                string[] lines = Encoding.UTF8.GetString(batch, 0, header).Split('\n');
                // batches is compared before it is incremented, so only the first batch prints its
                // header; the header text keeps its own newlines.
                if (batches++ == 0)
                    Console.Write(string.Join("\n", lines));
                // lines[4] is the field-type line. For "IEEE4","ULONG" a record is 8 bytes, so 24
                // binary bytes count as 3 records.
                records += (batch.Length - header) / RecordSize(lines[4]);
            }
            while (status == DBQueryStatus.QUERY_OK);
            Console.WriteLine(records + " records in " + batches + " batches");
            DllClass.CloseQueryResults(query);
            DllClass.Disconnect(connection);
            return 0;
        }

        static byte[] Fetch(uint query)
        {
            DBQueryStatus status;
            uint size;
            // Only one call is made and the query is closed straight away, so anything that does
            // not come back in that first call is never read.
            byte[] bytes = Copy(DllClass.GetQueryResults(query, 1000, out status, out size), size);
            DllClass.CloseQueryResults(query);
            return bytes;
        }

        static char* Utf8(string text)
        {
            // The "\0" is appended before encoding, so the buffer ends in a zero byte that the
            // callee can stop at.
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
            IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, memory, bytes.Length);
            // The pointer is typed char* for the DllClass signatures, but the memory holds UTF-8
            // bytes, not UTF-16 characters.
            return (char*)memory;
        }

        static byte[] Copy(void* data, uint size)
        {
            var bytes = new byte[size];
            // A null pointer gives an array of size zero-valued bytes rather than an exception.
            if (data != null)
                Marshal.Copy((IntPtr)data, bytes, 0, (int)size);
            return bytes;
        }

        /// <summary>
        /// The header is five text lines; the last gives the field types.
        /// </summary>
        static int HeaderLength(byte[] bytes)
        {
            // Starting at -1 makes the first search begin at byte 0, and each pass moves to the
            // next newline. After five passes, index + 1 is the first binary byte; with no newline
            // at all the result is 0.
            int index = -1;
            for (int line = 0; line < 5; line++)
                index = Array.IndexOf(bytes, (byte)'\n', index + 1);
            return index + 1;
        }

        static int RecordSize(string types)
        {
            // Quotes and a trailing \r are stripped from each type. ASCII(n) counts n bytes, IEEE8
            // and SecNano 8, USHORT and SHORT 2, BOOL 1, and every other type 4. For example,
            // "SecNano","IEEE4","ASCII(10)" gives 8 + 4 + 10 = 22 bytes.
            return types.Split(',').Select(t => t.Trim('"', '\r')).Sum(t =>
                t.StartsWith("ASCII(") ? int.Parse(t.Substring(6, t.Length - 7)) :
                t == "IEEE8" || t == "SecNano" ? 8 : t == "USHORT" || t == "SHORT" ? 2 : t == "BOOL" ? 1 : 4);
        }
    }
}
