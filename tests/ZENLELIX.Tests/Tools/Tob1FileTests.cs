/*
 * Builds TOB1 data with Tob1File, from a DataTable or from a list, and checks the header text, the
 * record bytes and the unmanaged copy it produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    public class Tob1FileTests
    {
        [Fact]
        public void DataTableToTob1File_WritesHeaderAndRecords()
        {
            var table = new DataTable("Table1");
            table.Columns.Add("TmStamp", typeof(DateTime));
            table.Columns.Add("RecNum", typeof(uint));
            table.Columns.Add("Temp", typeof(float));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(new DateTime(1990, 1, 1, 0, 1, 40), 1u, 1.5f, "a");
            table.Rows.Add(new DateTime(1990, 1, 1, 0, 1, 41), 2u, DBNull.Value, "bc");

            using (var tob1 = Tob1File.DataTableToTob1File(table))
            {
                string file = Path.GetTempFileName();
                tob1.OutputTob1File(file);
                byte[] bytes = File.ReadAllBytes(file);
                File.Delete(file);

                // Every header cell is quoted. TmStamp is written as SECONDS, RecNum as RECORD and
                // strings as ASCII(128), and there is no NANOSECONDS column because the table has
                // none. Line ends follow the platform, hence the Replace.
                string header = "\"TOB1\",\"\",\"\",\"\",\"\",\"\",\"\",\"Table1\"\r\n" +
                                "\"SECONDS\",\"RECORD\",\"Temp\",\"Name\"\r\n" +
                                "\"\",\"\",\"\",\"\"\r\n\"\",\"\",\"\",\"\"\r\n" +
                                "\"ULONG\",\"ULONG\",\"IEEE4\",\"ASCII(128)\"\r\n";
                // Each record is 4 bytes of SECONDS, 4 of RECORD, 4 of Temp and 128 of Name, 140
                // in all, so the header is everything before the last two records.
                Assert.Equal(header.Replace("\r\n", Environment.NewLine), Encoding.UTF8.GetString(bytes, 0, bytes.Length - 2 * 140));

                int first = bytes.Length - 2 * 140;
                // The first timestamp, 1 minute 40 seconds into the data's first day, is stored as
                // 100.
                Assert.Equal(100u, BitConverter.ToUInt32(bytes, first));
                Assert.Equal(1.5f, BitConverter.ToSingle(bytes, first + 8));
                Assert.Equal((byte)'a', bytes[first + 12]);
                Assert.Equal(2u, BitConverter.ToUInt32(bytes, first + 140 + 4));
                // The second row's DBNull Temp is written as NaN.
                Assert.True(float.IsNaN(BitConverter.ToSingle(bytes, first + 140 + 8)));
            }
        }

        [Fact]
        public void TimestampColumnInAnyCase_IsWrittenAsSeconds()
        {
            var table = new DataTable("Table1");
            // A column named tmstamp in lowercase is still treated as the timestamp.
            table.Columns.Add("tmstamp", typeof(DateTime));
            table.Rows.Add(new DateTime(1990, 1, 1, 0, 1, 40));
            using (var tob1 = new Tob1File(table.CreateDataReader(), table, 128))
            {
                int rows;
                Assert.True(tob1.ReadData(1, out rows));
                // ReadData converts one row into Data, whose first four bytes are SECONDS.
                Assert.Equal(100u, BitConverter.ToUInt32(tob1.Data.ToArray(), 0));
            }
        }

        [Fact]
        public void ListToTob1File_CopiesToUnmanagedMemory()
        {
            using (var tob1 = Tob1File.ListToTob1File("Names", new List<int> { 7, 8 }))
            {
                IntPtr memory = tob1.GetUnmanagedTob1Memory();
                Assert.NotEqual(IntPtr.Zero, memory);
                byte[] copy = new byte[tob1.Tob1Stream.Length];
                System.Runtime.InteropServices.Marshal.Copy(memory, copy, 0, copy.Length);
                // The last four bytes of the TOB1 image hold the list's last element, 8.
                Assert.Equal(8, BitConverter.ToInt32(copy, copy.Length - 4));
            }
        }
    }
}
