/*
 * Converts the rows of an IDataReader over a DataTable into a TOB1 image: a text header of quoted,
 * comma-separated lines followed by packed binary records. Tob1Header holds the five header lines
 * and turns them into bytes. The Tob1File constructor fills the header and a column-to-type map
 * from the table's columns. ReadData then pulls rows in batches, and WriteData packs each value
 * into the Data stream. Tob1Stream joins header and data on first use and caches them, and
 * GetUnmanagedTob1Memory copies that image into unmanaged memory that Dispose or the next ReadData
 * frees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ZENLELIX.Tools;

namespace ZENLELIX.Tools
{
    // data type for pars, usually
    public class Tuple<T1>
    {
        /// <summary>
        /// Inside ZENLELIX.Tools these classes are found before System.Tuple, so Tuple in this
        /// namespace refers to these types.
        /// </summary>
        public Tuple(T1 item1)
        {
            Item1 = item1;
        }

        public T1 Item1 { get; set; }
    }

    /// <summary>
    /// Each arity derives from the one below it, so a Tuple&lt;T1, T2, T3&gt; can be passed
    /// wherever a Tuple&lt;T1&gt; or a Tuple&lt;T1, T2&gt; is expected.
    /// </summary>
    public class Tuple<T1, T2> : Tuple<T1>
        {
            public Tuple(T1 item1, T2 item2) : base(item1)
            {
                Item2 = item2;
            }

            public T2 Item2 { get; set; }
        }

    public class Tuple<T1, T2, T3> : Tuple<T1, T2>
        {
            public Tuple(T1 item1, T2 item2, T3 item3) : base(item1, item2)
            {
                Item3 = item3;
            }

            public T3 Item3 { get; set; }
        }

    public class Tob1Header
    {
        public List<string> Environment { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> Units { get; set; }
        public List<string> Processes { get; set; }
        public List<Tuple<TOB1DataType, string>> DataTypes { get; set; } 

        public Tob1Header()
        {
            Environment = new List<string>();
            FieldNames = new List<string>();
            Units = new List<string>();
            Processes = new List<string>();
            DataTypes = new List<Tuple<TOB1DataType, string>>();
        }

        /// <summary>
        /// Lines are written in the order environment, field names, units, processes and data
        /// types. The last four lists hold one entry per column, so their lines line up column by
        /// column.
        /// </summary>
        public byte[] GetBytesForFullHeader()
        {
            List<byte> list = new List<byte>();

            list.AddRange(getBytesFromList(Environment));
            list.AddRange(getBytesFromList(FieldNames));
            list.AddRange(getBytesFromList(Units));
            list.AddRange(getBytesFromList(Processes));
            list.AddRange(getBytesFromTupleList(DataTypes));

            return list.ToArray();
        }

        /// <summary>
        /// Every item is quoted and followed by a comma except the last, which ends the line with
        /// Environment.NewLine; ["TOB1", "", "T"] gives "TOB1","","T" plus a newline. The list must
        /// hold at least one item, because the last one is written outside the loop.
        /// </summary>
        private byte[] getBytesFromList<T>(List<T> list)
        {
            List<byte> byteList = new List<byte>();

            for (int index = 0; index < list.Count - 1; index++)
            {
                byteList.AddRange(Encoding.UTF8.GetBytes("\"" + list[index].ToString() + "\","));
            }
            byteList.AddRange(Encoding.UTF8.GetBytes("\"" + list[list.Count - 1].ToString() + "\"" + System.Environment.NewLine));

            return byteList.ToArray();
        }

        /// <summary>
        /// Writes Item2 when it is set, such as ASCII(128), and otherwise the enum name in Item1,
        /// such as ULONG. Quoting and separators follow getBytesFromList.
        /// </summary>
        private byte[] getBytesFromTupleList<T>(List<Tuple<T, string>> tuple)
        {
            if (tuple.Count == 0) return null;

            List<byte> byteList = new List<byte>();
            for (int i = 0; i < tuple.Count - 1; i++)
            {
                var t = tuple.ElementAt(i);
                if (string.IsNullOrEmpty(t.Item2))
                {
                    byteList.AddRange(Encoding.UTF8.GetBytes("\"" + t.Item1 + "\","));
                }
                else
                {
                    byteList.AddRange(Encoding.UTF8.GetBytes("\"" + t.Item2 + "\","));
                }
            }

            var last = tuple.ElementAt(tuple.Count - 1);
            if (string.IsNullOrEmpty(last.Item2))
            {
                byteList.AddRange(Encoding.UTF8.GetBytes("\"" + last.Item1 + "\"" + System.Environment.NewLine));
            }
            else
            {
                byteList.AddRange(Encoding.UTF8.GetBytes("\"" + last.Item2 + "\"" + System.Environment.NewLine));
            }

            return byteList.ToArray();
        }
    }

    public class Tob1File : IDisposable
    {
        /// <summary>
        /// Raw bit patterns written for null float and double values; IEEE 754 reads both as NaN.
        /// </summary>
        private const int FloatQuietNan = 0x7FFFFFFF;
        private const long DoubleQuietNan = 0x7FFFFFFFFFFFFFFF;

        protected const int defaultAsciiArraySize = 128;

        /// <summary>
        /// Block returned by GetUnmanagedTob1Memory; ReadData and Dispose free it.
        /// </summary>
        IntPtr unmanagedMemory = IntPtr.Zero;

        MemoryStream _tob1Stream = null;

        protected IDataReader dataReader;
        protected DataTable table;
        /// <summary>
        /// Set when ReadData has already advanced the reader onto a row it has not yet written. The
        /// next call must use that row instead of calling Read again, or the row would be skipped.
        /// </summary>
        private bool hasCachedRecord = false;

        public Tob1Header Header { get; set; }
        public MemoryStream Data { get; set; }
        public Dictionary<int, TOB1DataType> ColumnTypeMap { get; private set; }

        public int AsciiArraySize { get; set; }

        /// <summary>
        /// Built on first access from the header and the Data bytes written so far, then cached.
        /// ReadData clears the cache so the next access rebuilds it. Only Data.Length bytes are
        /// copied, since GetBuffer can return unused capacity beyond the data.
        /// </summary>
        public MemoryStream Tob1Stream
        {
            get
            {
                if (_tob1Stream == null)
                {
                    _tob1Stream = new MemoryStream();

                    byte[] headerBytes = Header.GetBytesForFullHeader();

                    _tob1Stream.Flush();
                    _tob1Stream.Position = 0;
                    _tob1Stream.Write(headerBytes, 0, headerBytes.Length);
                    _tob1Stream.Write(Data.GetBuffer(), 0, (int)Data.Length);
                }

                return _tob1Stream;
            }
        }

        /// <summary>
        /// The keys of ColumnTypeMap are the table's column ordinals, which ReadData also uses to
        /// index the reader. TmStamp, NanoSeconds and RecNum columns, matched ignoring case, become
        /// the ULONG fields SECONDS, NANOSECONDS and RECORD. Other columns keep their name and take
        /// their type from NativeTypeToTOB1Type. asciiSize only sets the ASCII(n) text in the
        /// header, while WriteData sizes strings by AsciiArraySize, so the two must agree for the
        /// header to describe the data.
        /// </summary>
        public Tob1File(IDataReader dataReader, DataTable table, int asciiSize) : this(table.TableName)
        {
            if (dataReader == null)
                throw new ArgumentNullException("dataReader");
            if (table == null)
                throw new ArgumentNullException("table");

            this.dataReader = dataReader;
            this.table = table;

            // create the tob1 file
            int columnNumber = 0;

            foreach (DataColumn column in table.Columns)
            {
                if (column.ColumnName.ToLower() == "tmstamp")
                {
                    Header.FieldNames.Add("SECONDS");
                    Header.DataTypes.Add(new Tuple<TOB1DataType, string>(TOB1DataType.ULONG, null));
                    ColumnTypeMap.Add(columnNumber, TOB1DataType.ULONG);
                }
                else if (column.ColumnName.ToLower() == "nanoseconds")
                {
                    Header.FieldNames.Add("NANOSECONDS");
                    Header.DataTypes.Add(new Tuple<TOB1DataType, string>(TOB1DataType.ULONG, null));
                    ColumnTypeMap.Add(columnNumber, TOB1DataType.ULONG);
                }
                else if (column.ColumnName.ToLower() == "recnum")
                {
                    Header.FieldNames.Add("RECORD");
                    Header.DataTypes.Add(new Tuple<TOB1DataType, string>(TOB1DataType.ULONG, null));
                    ColumnTypeMap.Add(columnNumber, TOB1DataType.ULONG);
                }
                else
                {
                    Header.FieldNames.Add(column.ColumnName);
                    TOB1DataType tob1DataType = NativeTypeToTOB1Type(column.DataType);
                    if (tob1DataType == TOB1DataType.ASCII)
                    {
                        Header.DataTypes.Add(new Tuple<TOB1DataType, string>(tob1DataType, tob1DataType + "(" + asciiSize + ")"));
                    }
                    else
                    {
                        Header.DataTypes.Add(new Tuple<TOB1DataType, string>(tob1DataType, null));
                    }
                    ColumnTypeMap.Add(columnNumber, tob1DataType);
                }
                // An empty unit and process per column keeps those header lines as long as the
                // field-name line.
                Header.Units.Add("");
                Header.Processes.Add("");

                columnNumber++;
            } //done creating the ZENLELIX tob1 file
        }

        public void Dispose()
        {
            CloseDataRead();
            freeUnmanagedMemory();
            if(_tob1Stream != null)
            {
                _tob1Stream.Close();
                _tob1Stream = null;
            }
            if(Data != null)
            {
                Data.Close();
                Data = null;
            }
        }

        // Destructor
        ~Tob1File()
        {
            Dispose();
        }

        void freeUnmanagedMemory()
        {
            unmanagedMemory = FreeUnmanagedMemory(unmanagedMemory);
        }

        /// <summary>
        /// The environment line is "TOB1", six empty entries and the table name as the eighth
        /// entry.
        /// </summary>
        public Tob1File(string tableName)
        {
            AsciiArraySize = defaultAsciiArraySize;

            ColumnTypeMap = new Dictionary<int, TOB1DataType>();

            Data = new MemoryStream();
            Header = new Tob1Header();

            Header.Environment.Add("TOB1");
            Header.Environment.Add("");
            Header.Environment.Add("");
            Header.Environment.Add("");
            Header.Environment.Add("");
            Header.Environment.Add("");
            Header.Environment.Add("");
            Header.Environment.Add(tableName);
        }

        /// <summary>
        /// Types not listed here, such as decimal or short, fall back to IEEE4, so WriteData
        /// converts them with Convert.ToSingle. int and long both map to LONG, and uint and ulong
        /// both map to ULONG; WriteData writes each of these as 4 bytes.
        /// </summary>
        public static TOB1DataType NativeTypeToTOB1Type(Type type)
        {
            if (type == typeof(string))
                return TOB1DataType.ASCII;
            if (type == typeof(int))
                return TOB1DataType.LONG;
            if (type == typeof(uint))
                return TOB1DataType.ULONG;
            if (type == typeof(ulong))
                return TOB1DataType.ULONG;
            if (type == typeof(long))
                return TOB1DataType.LONG;
            if (type == typeof(float))
                return TOB1DataType.IEEE4;
            if (type == typeof(double))
                return TOB1DataType.IEEE8;
            if (type == typeof(bool))
                return TOB1DataType.BOOL;
            if (type == typeof(DateTime))
                return TOB1DataType.SecNano;
            if (type == typeof(UInt16))
                return  TOB1DataType.USHORT;
            
            return TOB1DataType.IEEE4;
        }

        /// <summary>
        /// Appends one value to Data in the form of the column's mapped type, in BitConverter's
        /// machine byte order. DBNull becomes a fixed value per type: NaN patterns for floats, 0
        /// for ULONG and USHORT, Int32.MinValue for LONG, false for BOOL and an all-zero string.
        /// Values that Convert cannot turn into the type throw, and ReadData catches that.
        /// </summary>
        public void WriteData(int columnNumber, object data)
        {
             TOB1DataType tOB1DataType = ColumnTypeMap[columnNumber];
            switch (tOB1DataType)
            {
                case TOB1DataType.IEEE4L:
                case TOB1DataType.IEEE4:
                    if (data is DBNull)
                    {
                        data = FloatQuietNan;
                        Data.Write(BitConverter.GetBytes((Int32)data), 0, 4);
                    }
                    else
                    {
                        Data.Write(BitConverter.GetBytes(Convert.ToSingle(data)), 0, 4);
                    }
                    break;
                case TOB1DataType.IEEE8:
                    if (data is DBNull)
                    {
                        data = DoubleQuietNan;
                        Data.Write(BitConverter.GetBytes(Convert.ToInt64(data)), 0, 8);
                    }
                    else
                    {
                        Data.Write(BitConverter.GetBytes(Convert.ToDouble(data)), 0, 8);
                    }
                    break;
                case TOB1DataType.ULONG:
                    if (data is DBNull)
                        data = 0u;
                    Data.Write(BitConverter.GetBytes(Convert.ToUInt32(data)), 0, 4);
                    break;
                case TOB1DataType.LONG:
                    if (data is DBNull)
                    {
                        data = Int32.MinValue;
                        Data.Write(BitConverter.GetBytes(Convert.ToInt32(data)), 0, 4);
                    }
                    else
                    {
                        Data.Write(BitConverter.GetBytes(Convert.ToInt32(data)), 0, 4);
                    }
                    break;
                case TOB1DataType.SecNano:
                    // Seconds and the leftover nanoseconds are each held in a long and stored as
                    // two 4-byte values. On a little-endian machine, the first four bytes from
                    // GetBytes are the low 32 bits.
                    if (!(data is DBNull))
                    {
                        long nanoseconds = Conversion.DateTimeToNanoSecondsSinceJan1990((DateTime)data);

                        long seconds = nanoseconds / Conversion.NANOSECOND_PER_SEC;

                        //seconds since 1990
                        Data.Write(BitConverter.GetBytes(seconds), 0, 4);

                        nanoseconds = nanoseconds % Conversion.NANOSECOND_PER_SEC;

                        //Nano Seconds
                        Data.Write(BitConverter.GetBytes(nanoseconds), 0, 4);
                    }
                    else
                    {
                        // A null timestamp writes 8 zero bytes, the same width as the seconds and
                        // nanoseconds together.
                        Data.Write(BitConverter.GetBytes((ulong)0), 0, 8);
                    }
                    break;
                case TOB1DataType.BOOL:
                    if (data is DBNull)
                        data = false;
                    if (Convert.ToBoolean(data))
                    {
                        // GetBytes(-1) gives four 0xFF bytes and only the first is written, so
                        // true is stored as 0xFF and false as 0x00.
                        Data.Write(BitConverter.GetBytes(-1), 0, 1);
                    }
                    else
                    {
                        Data.Write(BitConverter.GetBytes(0), 0, 1);
                    }
                    break;
                case TOB1DataType.ASCII:
                    string str = string.Empty;
                    if (!(data is DBNull))
                        str = data.ToString();
                    // Strings are UTF-8 encoded into exactly AsciiArraySize bytes. Longer ones are
                    // cut at that many bytes and shorter ones padded with zeros, so "abc" with
                    // size 128 gives 3 text bytes and 125 zeros.
                    byte[] tempData = Encoding.UTF8.GetBytes(str);

                    byte[] buffer = new byte[AsciiArraySize];
                    if (tempData.Count() > buffer.Count())
                    {
                        Buffer.BlockCopy(tempData, 0, buffer, 0, AsciiArraySize);
                    }
                    else
                    {
                        Buffer.BlockCopy(tempData, 0, buffer, 0, tempData.Count());
                        for (int i = tempData.Count(); i < AsciiArraySize; i++)
                        {
                            buffer[i] = 0x0;
                        }
                    }

                    Data.Write(buffer, 0, AsciiArraySize);
                    break;
                case TOB1DataType.USHORT:
                    if (data is DBNull)
                        data = (ushort)0;
                    Data.Write(BitConverter.GetBytes(Convert.ToUInt16(data)), 0, 2);
                    break;
            }
        }

        /// <summary>
        /// Fills a new Data stream with up to numberOfRecords rows. After that many rows it reads
        /// one more to learn whether any remain. Example, five rows read two at a time: calls one
        /// and two each write two rows and leave a row cached. Call three writes row five, reaches
        /// the end, closes the reader and reports one. A fourth call returns false with zero. A
        /// numberOfRecords of zero or less never matches, so all rows go in one call.
        /// </summary>
        public bool ReadData(int numberOfRecords, out int numberOfRecordsRead)
        {
            if (dataReader == null)
            {
                numberOfRecordsRead = 0;
                return false;
            }

            // Data is replaced rather than appended to, so it holds only this batch. The unmanaged
            // copy and the cached Tob1Stream belong to the previous batch and are dropped.
            freeUnmanagedMemory();
            Data = new MemoryStream();
            _tob1Stream = null;

            int recordsRead = 0;
            bool isDataRead = false;

            while (hasCachedRecord || dataReader.Read())
            {
                hasCachedRecord = false; // we're about the use the cached record so it has "now" been used

                isDataRead = true;

                for (int columnNumber = 0; columnNumber < table.Columns.Count; columnNumber++)
                {
                    // A TmStamp column, matched ignoring case as in the constructor, is written as
                    // whole seconds only, 4 bytes, which matches the SECONDS field. Nanoseconds come
                    // from a separate column.
                    if (table.Columns[columnNumber].ColumnName.ToLower() == "tmstamp")
                    {
                        ulong seconds = (ulong)(Conversion.DateTimeToNanoSecondsSinceJan1990(Convert.ToDateTime(dataReader[columnNumber])) / Conversion.NANOSECOND_PER_SEC);
                        Data.Write(BitConverter.GetBytes(seconds), 0, 4);  
                    }
                    else
                    {
                        try
                        {
                            WriteData(columnNumber, dataReader[columnNumber]);
                        }
                        catch (Exception)
                        {
                            // Data may hold part of the failed record here; the count covers only
                            // whole records.
                            numberOfRecordsRead = recordsRead;
                            return false;
                        }
                    }
                }

                recordsRead++;

                if (recordsRead == numberOfRecords)
                {
                    numberOfRecordsRead = recordsRead;

                    // cache the next record, to see if we reached the end
                    hasCachedRecord = dataReader.Read();
                    // If the peek finds no row, the loop condition calls Read once more, gets
                    // false and falls through to the cleanup below.
                    if (hasCachedRecord)
                    {
                        // someone should call us again to see what's next (the cached record)
                        return true;
                    }
                }
            }
            
            // read all records - cleanup
            CloseDataRead();
            if (isDataRead)
            {
                numberOfRecordsRead = recordsRead;
            }
            else
            {
                numberOfRecordsRead = 0;
            }
            return true;
        }

        /// <summary>
        /// Closes the reader only if it is still open and ignores errors from Close. It then drops
        /// the reference, after which ReadData returns false.
        /// </summary>
        public virtual void CloseDataRead()
        {
            if (dataReader != null && !dataReader.IsClosed)
            {
                try
                {
                    dataReader.Close();
                }
                catch (Exception) { }
                finally
                {
                    dataReader = null;
                }
            }
        }

        /// <summary>
        /// Builds a one-column table named after the list, with the column typed as T and one row
        /// per item. A listName such as "RecNum" is treated as the special column by the
        /// constructor.
        /// </summary>
        public static Tob1File ListToTob1File<T>(string listName, List<T> list)
        {
            DataTable table = new DataTable(listName);
            DataColumn column = table.Columns.Add();
            column.DataType = typeof(T);
            column.ColumnName = listName;

            foreach (T data in list)
            {
                table.Rows.Add(new object[] { data });
            }

            return DataTableToTob1File(table);
        }

        /// <summary>
        /// Asks ReadData for exactly the table's row count, so every row lands in Data in one batch
        /// and the reader is closed afterwards.
        /// </summary>
        public static Tob1File DataTableToTob1File(DataTable table)
        {
            Tob1File tob1File = new Tob1File(table.CreateDataReader(), table, defaultAsciiArraySize);
            int rows;
            tob1File.ReadData(table.Rows.Count, out rows); //should generate tob1 inside stream

            return tob1File;
        }

        /// <summary>
        /// Copies the array returned by Tob1Stream.GetBuffer() and keeps the pointer so Dispose or
        /// the next ReadData can free it.
        /// </summary>
        public IntPtr GetUnmanagedTob1Memory()
        {
            unmanagedMemory = GetUnmanagedMemory(Tob1Stream.GetBuffer());
            return unmanagedMemory;
        }

        /// <summary>
        /// Writes Tob1Stream.Length bytes of the buffer, creating the file or replacing an existing
        /// one.
        /// </summary>
        public void OutputTob1File(string fileName)
        {
            FileStream fileStream = new FileStream(fileName, FileMode.Create);
            fileStream.Write(Tob1Stream.GetBuffer(), 0, (int)Tob1Stream.Length);
            fileStream.Close();
        }

        /// <summary>
        /// With isString set, one extra zero byte follows the data as a terminator. A failed
        /// allocation returns IntPtr.Zero instead of throwing. A non-zero result must be released
        /// with FreeUnmanagedMemory.
        /// </summary>
        public static IntPtr GetUnmanagedMemory(byte[] bytes, bool isString=false)
        {
            try
            {
                IntPtr m;
                if (isString)
                {
                    m = Marshal.AllocHGlobal(bytes.Length + 1);
                    Marshal.Copy(bytes, 0, m, bytes.Length);
                    Marshal.WriteByte(m, bytes.Length, 0);
                }
                else
                {
                    m = Marshal.AllocHGlobal(bytes.Length);
                    Marshal.Copy(bytes, 0, m, bytes.Length);
                }

                return m;
            }
            catch (OutOfMemoryException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero after freeing, so callers can assign the result back and a repeated
        /// call does nothing.
        /// </summary>
        public static IntPtr FreeUnmanagedMemory(IntPtr memory)
        {
            if (memory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(memory);
                memory = IntPtr.Zero;
            }
            return memory;
        }
    }

}
