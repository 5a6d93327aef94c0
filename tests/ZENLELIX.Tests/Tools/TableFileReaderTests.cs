/*
 * Writes small TOB1 files to temp files, reads them back through TableFileReader and CSIDFT_File,
 * and checks fields, values, positions and byte counts. The files come either from Tob1File built
 * from a DataTable, or from a hand-written ASCII header followed by raw record bytes.
 * TableFileReader merges SECONDS and NANOSECONDS into one TmStamp field, while CSIDFT_File keeps
 * them apart, which is why value indexes differ between tests. Every file made with NewFile is
 * deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZENLELIX.Tools;
using Record = ZENLELIX.Tools.Record;

namespace ZENLELIX.Tests.Tools
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so files only ever
    /// lists the current test's temp files.
    /// </summary>
    public class TableFileReaderTests : IDisposable
    {
        private readonly List<string> files = new List<string>();

        public void Dispose()
        {
            files.ForEach(File.Delete);
        }

        private string NewFile(byte[] bytes)
        {
            string file = Path.GetTempFileName();
            // The name is recorded before writing, so the file is deleted even if the write
            // throws.
            files.Add(file);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        private static Tob1File MakeTob1()
        {
            var table = new DataTable("Table1");
            table.Columns.Add("TmStamp", typeof(DateTime));
            table.Columns.Add("NANOSECONDS", typeof(uint));
            table.Columns.Add("RecNum", typeof(uint));
            table.Columns.Add("Temp", typeof(float));
            table.Columns.Add("Name", typeof(string));
            // The first row is 1 minute 40 seconds into the data's first day, stored as SECONDS
            // 100. Its 250000000 nanoseconds read back as 250 milliseconds.
            table.Rows.Add(new DateTime(1990, 1, 1, 0, 1, 40), 250000000u, 1u, 1.5f, "a");
            table.Rows.Add(new DateTime(1990, 1, 1, 0, 1, 41), 0u, 2u, 2.5f, "bc");
            return Tob1File.DataTableToTob1File(table);
        }

        private string WriteTob1()
        {
            using (var tob1 = MakeTob1())
                return NewFile(tob1.Tob1Stream.ToArray());
        }

        /// <summary>A TOB1 file with the timestamp and record columns, then the given columns.</summary>
        private string WriteTob1(string names, string types, params byte[] record)
        {
            // The header holds an eight-field environment line with table name T, then field
            // names, two empty lines and the data types. The three ULONG fields always come first.
            string header = "\"TOB1\",\"st\",\"\",\"\",\"\",\"\",\"\",\"T\"\r\nSECONDS,NANOSECONDS,RECORD," + names +
                            "\r\n\r\n\r\nULONG,ULONG,ULONG," + types + "\r\n";
            // These are little-endian ULONGs for SECONDS 100, NANOSECONDS 0 and RECORD 7, which
            // the AddData test expects back as 100u, 0u and 7u.
            byte[] time = new byte[] { 100, 0, 0, 0, 0, 0, 0, 0, 7, 0, 0, 0 };
            return NewFile(Encoding.ASCII.GetBytes(header).Concat(time).Concat(record).ToArray());
        }

        [Fact]
        public void TableFileReader_ReadsTob1FileThatTob1FileWrote()
        {
            var reader = new TableFileReader();
            // With an empty second argument, the header is read from the data file itself.
            Assert.Equal(CSIDFT.dft_open_file_results.dft_open_success, reader.OpenFile(WriteTob1(), ""));
            Assert.Equal(CSIDFT.dft_get_file_type_results.dft_type_tob1, reader.FileType);
            Assert.Equal("Table1", reader.TableName);
            // SECONDS and NANOSECONDS become one TmStamp field, and RECORD keeps the header's name
            // instead of the table's RecNum.
            Assert.Equal(new[] { "TmStamp", "RECORD", "Temp", "Name" }, reader.Fields.Select(f => f.Name));

            Record first = reader.ReadNextRecord();
            Assert.Equal(new DateTime(1990, 1, 1, 0, 1, 40, 250), first.TimeStamp);
            Assert.Equal(1u, first.RecNum);
            Assert.Equal(new object[] { first.TimeStamp, 1u, 1.5f, "a" }, first.Values);
            Record second = reader.ReadNextRecord();
            Assert.Equal(2u, second.RecNum);
            Assert.Equal("bc", second.Values[3]);
            Assert.Null(reader.ReadNextRecord());

            reader.UpdateBytesRead();
            // Each record has 12 bytes of timestamp and record number, 4 for the IEEE4 Temp and
            // 128 for the ASCII(128) Name, so two records come to 2 × 144 = 288. UpdateBytesRead
            // is called first so that BytesRead reflects the final position.
            Assert.Equal(2 * (12 + 4 + 128), reader.TotalBytes);
            Assert.Equal(reader.TotalBytes, reader.BytesRead);
            reader.CloseFile();
            // A closed reader returns null from ReadNextRecord instead of throwing.
            Assert.Null(reader.ReadNextRecord());
        }

        [Fact]
        public void TableFileReader_CloseFile_ReleasesTheFile()
        {
            // The data-file library keeps a limited number of files open at once.
            string file = WriteTob1();
            var reader = new TableFileReader();
            for (int i = 0; i < 100; i++)
            {
                Assert.Equal(CSIDFT.dft_open_file_results.dft_open_success, reader.OpenFile(file, ""));
                reader.CloseFile();
            }
        }

        [Fact]
        public void TableFileReader_OpenFileWithTdf_ReadsRecordsWithoutHeader()
        {
            using (var tob1 = MakeTob1())
            {
                // The header and the data are written to separate files; OpenFile takes the data
                // file first and the header file second.
                string tdf = NewFile(tob1.Header.GetBytesForFullHeader());
                string data = NewFile(tob1.Data.ToArray());
                var reader = new TableFileReader();
                Assert.Equal(CSIDFT.dft_open_file_results.dft_open_success, reader.OpenFile(data, tdf));
                Assert.Equal(1u, reader.ReadNextRecord().RecNum);
                Assert.Equal(2u, reader.ReadNextRecord().RecNum);
                reader.CloseFile();
            }
        }

        [Fact]
        public void CSIDFT_File_ReadsRecordsSeeksAndFindsLast()
        {
            var file = new CSIDFT_File();
            Assert.Equal(CSIDFT.dft_open_file_results.dft_open_success, file.OpenFile(WriteTob1()));
            Assert.Equal(CSIDFT.dft_get_file_type_results.dft_type_tob1, file.GetFileType());
            // These raw fields keep SECONDS, NANOSECONDS and RECORD apart, yet TimeStamp is still
            // built from the first two.
            Assert.Equal(new[] { "SECONDS", "NANOSECONDS", "RECORD", "Temp", "Name" }, file.Fields.Select(f => f.Name));

            Record first = file.ReadNextRecord();
            Assert.Equal(new DateTime(1990, 1, 1, 0, 1, 40, 250), first.TimeStamp);
            Assert.Equal(1u, first.RecNum);
            Assert.Equal(new object[] { 100u, 250000000u, 1u, 1.5f, "a" }, first.Values);

            // GetLastRecord leaves the position at the end, so the next read returns null until
            // ResetToBeginning.
            Record last = file.GetLastRecord();
            Assert.Equal(2u, last.RecNum);
            Assert.Null(file.ReadNextRecord());
            file.UpdateBytesRead();
            Assert.Equal(file.TotalBytes, file.BytesRead);

            file.ResetToBeginning();
            Assert.Equal(1u, file.ReadNextRecord().RecNum);
            file.CloseFile();
        }

        [Fact]
        public void CSIDFT_File_AddData_WritesRecordsReadFromATob1File()
        {
            // One record for six columns: 2 FP2 bytes, IEEE4 2.5, ULONG 9, LONG -3, a BOOL byte
            // 0xFF, and ASCII(4) "ab" padded with zeros.
            byte[] values = new byte[] { 0x64, 0xD3 }.Concat(BitConverter.GetBytes(2.5f)).Concat(BitConverter.GetBytes(9u))
                .Concat(BitConverter.GetBytes(-3)).Concat(new byte[] { 0xFF, (byte)'a', (byte)'b', 0, 0 }).ToArray();
            var source = new CSIDFT_File();
            source.OpenFile(WriteTob1("F,I,U,L,B,S", "FP2,IEEE4,ULONG,LONG,BOOL,ASCII(4)", values));
            Record record = source.ReadNextRecord();

            // This stream takes its field layout from source, so it accepts the Record read from
            // source.
            var stream = new CSIDFT_File(source);
            Assert.Equal(CSIDFT.dft_open_file_results.dft_open_success, stream.dft_open_app_stream());
            Assert.Equal(CSIDFT.dft_add_stream_data_results.dft_add_success, stream.AddData(record));
            byte[] header, data;
            uint size;
            // Time and record number are included, so the reread values start with 100, 0 and 7
            // from the source file.
            stream.GetHeader(out header, out size, CSIDFT.dft_output_types.dft_output_tob1, CSIDFT.dft_format_options.dft_options_include_time | CSIDFT.dft_format_options.dft_options_include_record_no);
            stream.GetData(out data, out size, CSIDFT.dft_output_types.dft_output_tob1, 3);
            stream.CloseFile();
            source.CloseFile();

            var output = new CSIDFT_File();
            output.OpenFile(NewFile(header.Concat(data).ToArray()));
            // The FP2 field reads as 1.235, 0xFF reads as true, and the zero padding is trimmed
            // from "ab".
            Assert.Equal(new object[] { 100u, 0u, 7u, 1.235f, 2.5f, 9u, -3, true, "ab" }, output.ReadNextRecord().Values);
            output.CloseFile();
        }

        [Fact]
        public void OpenFile_ReportsMissingAndIncompleteFiles()
        {
            var reader = new TableFileReader();
            // A missing file gives dft_open_failed and leaves Fields null.
            Assert.Equal(CSIDFT.dft_open_file_results.dft_open_failed, reader.OpenFile("/nonexistent/file.dat", ""));
            Assert.Null(reader.Fields);

            // This header starts its fields with RECORD and has no SECONDS or NANOSECONDS, so
            // OpenFile throws with a message that names the timestamp.
            string noTimestamp = NewFile(Encoding.ASCII.GetBytes("TOB1,,,,,,,T\r\nRECORD,A\r\n\r\n\r\nULONG,IEEE4\r\n"));
            Exception e = Assert.Throws<Exception>(() => reader.OpenFile(noTimestamp, ""));
            Assert.Contains("timestamp", e.Message);
        }

        [Fact]
        public void Fp2_EncodesAndDecodes()
        {
            var stream = new CSIDFT_File();
            // The fields are set by hand: three ULONGs at 0, 4 and 8, then five FP2 fields at 12,
            // 14, 16, 18 and 20.
            stream.Fields = new[] { "SECONDS", "NANOSECONDS", "RECORD" }
                .Select((n, i) => new TOB1Field { Name = n, DataType = TOB1DataType.ULONG, DataLength = 4, position = 4 * i })
                .Concat(Enumerable.Range(0, 5).Select(i => new TOB1Field { Name = "F" + i, DataType = TOB1DataType.FP2, DataLength = 2, position = 12 + 2 * i }))
                .ToList();
            stream.dft_open_app_stream();
            var record = new Record();
            foreach (object value in new object[] { 0u, 0u, 1u, 1.2345f, 12.34f, -123.4f, 800.4f, 9000f })
                record.AddValue(value);
            Assert.Equal(CSIDFT.dft_add_stream_data_results.dft_add_success, stream.AddData(record));

            byte[] buffer;
            uint size;
            stream.GetData(out buffer, out size, CSIDFT.dft_output_types.dft_output_tob1, 3);
            // Only the ten FP2 bytes after the 12 leading bytes are compared, two bytes per value.
            Assert.Equal(new byte[] { 0x64, 0xD3, 0x44, 0xD2, 0xA4, 0xD2, 0x03, 0x20, 0x1F, 0x3F }, buffer.Skip(12));

            stream.ResetToBeginning();
            // Reading back shows what the format keeps: 1.2345 returns as 1.235, 800.4 as 800 and
            // 9000 as 7999. Skip(3) passes over the three raw leading fields.
            Assert.Equal(new object[] { 1.235f, 12.34f, -123.4f, 800f, 7999f }, stream.ReadNextRecord().Values.Skip(3));
            stream.CloseFile();

            var reader = new TableFileReader();
            // These four FP2 byte pairs are expected to read as positive infinity, negative
            // infinity, NaN and zero; Skip(2) passes over TmStamp and RECORD.
            reader.OpenFile(WriteTob1("A,B,C,D", "FP2,FP2,FP2,FP2", 0x1F, 0xFF, 0x9F, 0xFF, 0x9F, 0xFE, 0x80, 0x00), "");
            Assert.Equal(new object[] { float.PositiveInfinity, float.NegativeInfinity, float.NaN, 0f }, reader.ReadNextRecord().Values.Skip(2));
            reader.CloseFile();
        }

        [Fact]
        public void DataTypes_AreParsedFromTheHeader()
        {
            var reader = new TableFileReader();
            byte[] record = BitConverter.GetBytes(2.5).Concat(BitConverter.GetBytes(-3)).Concat(BitConverter.GetBytes((ushort)9))
                .Concat(new byte[] { 1, (byte)'a', (byte)'b', 0, 0 }).ToArray();
            reader.OpenFile(WriteTob1("D,L,U,B,S", "IEEE8,LONG,USHORT,BOOL,ASCII(4)", record), "");
            Assert.Equal(new[] { TOB1DataType.IEEE8, TOB1DataType.LONG, TOB1DataType.USHORT, TOB1DataType.BOOL, TOB1DataType.ASCII },
                         reader.Fields.Skip(2).Select(f => f.DataType).ToArray());
            // Each position adds the previous field's size after the 12 leading bytes: IEEE8 at
            // 12, LONG at 20, USHORT at 24, BOOL at 26 and ASCII(4) at 27.
            Assert.Equal(new[] { 12, 20, 24, 26, 27 }, reader.Fields.Skip(2).Select(f => f.position));
            Assert.Equal(4, reader.Fields[6].DataLength);
            Assert.Equal(new object[] { 2.5, -3, (ushort)9, true, "ab" }, reader.ReadNextRecord().Values.Skip(2));
            reader.CloseFile();

            // A SHORT field makes OpenFile throw NotImplementedException; the two zero bytes are
            // only its record value.
            Assert.Throws<NotImplementedException>(() => reader.OpenFile(WriteTob1("X", "SHORT", 0, 0), ""));
        }
    }
}
