/*
 * Reads and writes TOB1 binary data through the native DFT library, wrapping the numeric handle
 * that CSIDFT returns. OpenFile obtains the handle and parses the TOB1 header text the library
 * formats into station metadata and a Fields list with byte offsets. ReadNextRecord then has the
 * library format each record as TOB1 bytes and decodes them into a Record using those offsets. For
 * writing, dft_open_app_stream builds a TOB1 header from the same properties and Fields, and
 * AddData encodes Record values into that record layout. Fields, fileHandle and
 * SingleDateTimeField are shared by all these paths, so Fields must be filled, by reading a header
 * or by the caller, before records are read or added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ZENLELIX.Tools
{
    public class CSIDFT_File
    {
        /// <summary>
        /// Holds one encoded FP2 value: a is the high byte and b the low byte, the order in which
        /// AddData writes them and zenlelixFs2ToFloat reads them.
        /// </summary>
        private struct FP2
        {
            public byte a;
            public byte b;
        }

        /// <summary>
        /// Header lines end in CR LF, and the parsing loops stop when the current byte is CR.
        /// </summary>
        const int CR = 0x0d;
        const int LF = 0x0a;
        const int NS_PER_TICK = 100;

        string filename;
        /// <summary>
        /// Filled from dft_get_data_len_ex when a header is read; zero otherwise.
        /// </summary>
        long totalBytes;
        /// <summary>
        /// Stale until UpdateBytesRead is called; nothing else updates it.
        /// </summary>
        long bytesRead;

        /// <summary>
        /// Zero means no file or stream is open: Reset sets it to 0, and ReadNextRecord returns
        /// null without calling the library while it is 0.
        /// </summary>
        uint fileHandle;

        // Public Properites
        public String Filename { get { return filename; } }
        /// <summary>
        /// These seven values come from the first header line, in this order after the leading
        /// format name, and buildHeader writes them back in the same order.
        /// </summary>
        public string StationName { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string OSVersion { get; set; }
        public string ProgramName { get; set; }
        public string ProgramSignature { get; set; }
        public string TableName { get; set; }

        /// <summary>
        /// Null until a header is read. The order matches the record layout, and each field's
        /// position is its byte offset inside a record.
        /// </summary>
        public List<TOB1Field> Fields { get; set; }
        public long TotalBytes { get { return totalBytes; } }
        /// <summary>
        /// True when the separate seconds and nanoseconds columns were merged into one SecNano
        /// TmStamp field. ReadNextRecord also uses it to pick where the record number sits in
        /// Values.
        /// </summary>
        public bool SingleDateTimeField { get; set; }
        public long BytesRead { get { return bytesRead; } }

        public CSIDFT_File()
        {
            Reset();
        }

        /// <summary>
        /// Copies the metadata and a new TOB1Field for each field. The filename, the handle and
        /// SingleDateTimeField are not copied, so the copy starts with no open file. Enumerating a
        /// null file.Fields throws.
        /// </summary>
        public CSIDFT_File(CSIDFT_File file) : this()
        {
            StationName = file.StationName;
            Model = file.Model;
            SerialNumber = file.SerialNumber;
            OSVersion = file.OSVersion;
            ProgramName = file.ProgramName;
            ProgramSignature = file.ProgramSignature;
            TableName = file.TableName;

            Fields = new List<TOB1Field>();
            foreach (TOB1Field Field in file.Fields)
            {
                TOB1Field newField = new TOB1Field(Field);
                Fields.Add(newField);
            }
        }

        /// <summary>
        /// Clears state but does not release the native handle; CloseFile releases it before
        /// calling this.
        /// </summary>
        private void Reset()
        {
            StationName = "";
            Model = "";
            SerialNumber = "";
            OSVersion = "";
            ProgramName = "";
            ProgramSignature = "";
            TableName = "";
            Fields = null;
            totalBytes = 0;
            bytesRead = 0;
            fileHandle = 0;
        }

        /// <summary>
        /// Stores the name and clears Fields. Only on success is the header parsed, with combining
        /// turned off, so the seconds and nanoseconds columns stay as separate fields. On failure
        /// the result is returned without throwing, and Fields stays null.
        /// </summary>
        public CSIDFT.dft_open_file_results OpenFile(string filename)
        {
            CSIDFT.dft_open_file_results openResult;
            this.filename = filename;
            Fields = null;
            openResult = CSIDFT.dft_open_file(out fileHandle, filename);
            if (openResult == CSIDFT.dft_open_file_results.dft_open_success)
                readFileHeader(false);
            return openResult;
        }

        /// <summary>
        /// Has the library format the header as TOB1 text, then walks its bytes with index i. Each
        /// readCSVString call consumes a value and its trailing comma, but stops at CR without
        /// consuming it. That is why every line ends with i += 2, which skips the CR LF. Line one
        /// holds eight values; the next lines hold the field names, units, processes and data
        /// types.
        /// </summary>
        private void readFileHeader(bool combineSecondsAndNanosecondsFields = true)
        {
            SingleDateTimeField = combineSecondsAndNanosecondsFields;
            String str;
            TOB1Field Field;
            byte[] ab;
            uint size;
            int i = 0;
            int j;
            int ioffset;
            CSIDFT.dft_get_data_len_ex(fileHandle, out totalBytes);
            Fields = new List<TOB1Field>();
            // The following code relies on the timestamp and record-number columns being at the
            // start of the field list, as the RecNum lookup in ReadNextRecord also assumes.
            CSIDFT.dft_format_data_file_header(fileHandle, (int)CSIDFT.dft_output_types.dft_output_tob1,
                                                    (uint)CSIDFT.dft_format_options.dft_options_include_time | (uint)CSIDFT.dft_format_options.dft_options_include_record_no);
            CSIDFT.get_buffer(fileHandle, out ab, out size);
            // Read and throw away first line - "TOB1".
            readCSVString(ref ab, ref i);
            // Station Name
            StationName = readCSVString(ref ab, ref i);
            // Model
            Model = readCSVString(ref ab, ref i);
            // Serial Number
            SerialNumber = readCSVString(ref ab, ref i);
            // OSVersion
            OSVersion = readCSVString(ref ab, ref i);
            // Program Name
            ProgramName = readCSVString(ref ab, ref i);
            // Program Signature
            ProgramSignature = readCSVString(ref ab, ref i);
            // Table Name
            TableName = readCSVString(ref ab, ref i);
            // Read CR/LF
            i += 2;
            // Read Field Names
            while (i < size && ab[i] != CR)
            {
                str = readCSVString(ref ab, ref i);
                // An empty name adds no field. Fields.Count can therefore be lower than the column
                // count, and the later loops stop assigning once j reaches it.
                if (str != "")
                {
                    Field = new TOB1Field();
                    Field.Name = str;
                    Fields.Add(Field);
                }
            }
            // Read CR/LF
            i += 2;
            // Read Units
            j = 0;
            while (i < size && ab[i] != CR)
            {
                str = readCSVString(ref ab, ref i);
                // Units are matched to fields by position. Values beyond Fields.Count are read and
                // dropped.
                if (j < Fields.Count)
                {
                    Fields[j].Units = str;
                    j++;
                }
            }

            // Read CR/LF
            i += 2;
            // Read Process
            j = 0;
            while (i < size && ab[i] != CR)
            {
                str = readCSVString(ref ab, ref i);
                if (j < Fields.Count)
                {
                    Fields[j].Process = str;
                    j++;
                }
            }

            // Read CR/LF
            i += 2;
            // Read Data Type
            ioffset = 0;
            j = 0;
            while (i < size && ab[i] != CR)
            {
                str = readCSVString(ref ab, ref i);
                if (j < Fields.Count)
                {
                    // position is the running sum of the earlier lengths. For ULONG, ULONG, ULONG,
                    // IEEE4, ASCII(16) the positions are 0, 4, 8, 12 and 16, and ioffset ends at
                    // 32.
                    stringToTOB1DataType(str, ref Fields[j].DataType, ref Fields[j].DataLength);
                    Fields[j].position = ioffset;
                    ioffset += Fields[j].DataLength;
                    j++;
                }
            }

            // Drops field 0 and turns the new field 0 into an 8-byte SecNano at position 0, which
            // spans the two former 4-byte columns. Later fields keep their offsets because 4 + 4 =
            // 8. This needs at least two fields.
            if (combineSecondsAndNanosecondsFields)
            {
                Fields.RemoveAt(0);
                Fields[0].Name = "TmStamp";
                Fields[0].Units = "";
                Fields[0].Process = "";
                Fields[0].position = 0;
                Fields[0].DataType = TOB1DataType.SecNano;
                Fields[0].DataLength = 8;
            }
        }

        /// <summary>
        /// Releases the native handle and clears all state, so the object can be reopened with
        /// OpenFile.
        /// </summary>
        public void CloseFile()
        {
            CSIDFT.dft_close_file(fileHandle);
            Reset();
        }

        /// <summary>
        /// Reads one value starting at pb[i]. It leaves i just past the comma that ends the value,
        /// or on the CR that ends the line. Quotes toggle a flag and are dropped. Commas inside
        /// quotes or parentheses stay in the value, so ASCII(16) and Temp(1,2) are each read as one
        /// value. When allowArrayNotation is false, Temp(1,2) becomes Temp_1_2: '(' and the inner
        /// comma turn into '_' and ')' is dropped. The loop stops only at a CR or an unprotected
        /// comma, so one must appear before the buffer ends.
        /// </summary>
        private string readCSVString(ref byte[] pb, ref int i, bool allowArrayNotation = true)
        {
            List<byte> ab = new List<byte>();
            char c = '\0';
            bool isInParenthesis = false;
            bool isInQuotes = false;

            // Bytes are compared one at a time and collected raw, then decoded as UTF-8. Multibyte
            // characters reach the default case and survive.
            c = (char)pb[i];
            while (c != CR)
            {
                switch (c)
                {
                    case '(':
                        isInParenthesis = true;
                        if (allowArrayNotation)
                        {
                            ab.Add(pb[i]);
                        }
                        else
                        {
                            ab.Add((byte)'_');
                        }
                        break;

                    case ')':
                        isInParenthesis = false;
                        if (allowArrayNotation)
                        {
                            ab.Add(pb[i]);
                        }
                        break;

                    case '"':
                        isInQuotes = !isInQuotes;
                        break;

                    // A tilde is always stored as an underscore, whatever allowArrayNotation is.
                    case '~':
                        ab.Add((byte)'_');
                        break;

                    case ',':
                        if (isInParenthesis || isInQuotes)
                        {
                            if (allowArrayNotation)
                            {
                                ab.Add(pb[i]);
                            }
                            else
                            {
                                ab.Add((byte)'_');
                            }
                        }
                        else
                        {
                            i++;
                            return Encoding.UTF8.GetString(ab.ToArray());
                        }
                        break;

                    default:
                        ab.Add(pb[i]);
                        break;
                }
                i++;
                c = (char)pb[i];
            }
            return Encoding.UTF8.GetString(ab.ToArray());
        }

        /// <summary>
        /// Appends the text as it is, with no quoting. The caller leaves out the comma after the
        /// last value of a line.
        /// </summary>
        private void writeCSVString(ref StringBuilder sb, String stringToWrite, Boolean writeComma)
        {
            sb.Append(stringToWrite);
            if (writeComma)
            {
                sb.Append(",");
            }
        }

        /// <summary>
        /// CR LF is the pair that readFileHeader skips with i += 2.
        /// </summary>
        private void writeEOLChars(ref StringBuilder sb) { sb.Append('\r'); sb.Append('\n'); }

        /// <summary>
        /// Maps a header type name to its enum value and byte length. For ASCII(16), open is 5 and
        /// close is 8, so Substring(6, 2) gives "16" and the length is 16. An unknown name throws
        /// NotImplementedException, and that exception escapes from OpenFile.
        /// </summary>
        private void stringToTOB1DataType(String dataType, ref TOB1DataType tob1DataType, ref int dataLength)
        {
            if (dataType.StartsWith("ASCII"))
            {
                int open;
                int close;
                String length;

                open = dataType.IndexOf('(');
                close = dataType.IndexOf(')');
                length = dataType.Substring(open + 1, close - open - 1);
                dataLength = int.Parse(length);
                tob1DataType = TOB1DataType.ASCII;
                return;
            }

            else
                switch (dataType)
                {
                    case "IEEE4L":
                        dataLength = 4;
                        tob1DataType = TOB1DataType.IEEE4L;
                        return;
                    case "IEEE4":
                        dataLength = 4;
                        tob1DataType = TOB1DataType.IEEE4;
                        return;
                    case "IEEE8":
                        dataLength = 8;
                        tob1DataType = TOB1DataType.IEEE8;
                        return;
                    case "FP2":
                        dataLength = 2;
                        tob1DataType = TOB1DataType.FP2;
                        return;
                    case "ULONG":
                        dataLength = 4;
                        tob1DataType = TOB1DataType.ULONG;
                        return;
                    case "LONG":
                        dataLength = 4;
                        tob1DataType = TOB1DataType.LONG;
                        return;
                    case "SecNano":
                        dataLength = 8;
                        tob1DataType = TOB1DataType.SecNano;
                        return;
                    case "BOOL":
                        dataLength = 1;
                        tob1DataType = TOB1DataType.BOOL;
                        return;
                    case "USHORT":
                        dataLength = 2;
                        tob1DataType = TOB1DataType.USHORT;
                        return;
                    default:
                        throw new NotImplementedException("dataType is not implemented: " + dataType.ToString());
                }
        }

        /// <summary>
        /// Returns null when no handle is open, at end of file, or on any read failure, so callers
        /// can loop until null. After a successful read, the library formats the current record as
        /// TOB1 bytes, and each field is decoded at its position with BitConverter, which uses the
        /// machine's byte order.
        /// </summary>
        public Record ReadNextRecord()
        {
            byte[] ab;
            uint size;
            Record Record = null;
            if (fileHandle > 0)
            {
                CSIDFT.dft_read_record_results res = CSIDFT.get_next_record(fileHandle);
                if (res == CSIDFT.dft_read_record_results.dft_read_success)
                {
                    CSIDFT.dft_format_record(fileHandle, (int)CSIDFT.dft_output_types.dft_output_tob1,
                                                        (uint)CSIDFT.dft_format_options.dft_options_include_time | (uint)CSIDFT.dft_format_options.dft_options_include_record_no);
                    CSIDFT.get_buffer(fileHandle, out ab, out size);
                    Record = new Record();
                    String s;
                    uint tmpUInt;

                    // loop through all fields adding the value to the record since record count is 
                    // same as field count then set the timestamp
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        TOB1Field Field = Fields[i];
                        switch (Field.DataType)
                        {
                            case TOB1DataType.IEEE4L:
                            case TOB1DataType.IEEE4:
                                Record.AddValue(BitConverter.ToSingle(ab, Field.position));
                                break;
                            case TOB1DataType.IEEE8:
                                Record.AddValue(BitConverter.ToDouble(ab, Field.position));
                                break;
                            case TOB1DataType.FP2:
                                // FP2 bytes are passed high byte first, as they appear in the
                                // record.
                                byte[] buff = new byte[2];
                                buff[0] = ab[Field.position];
                                buff[1] = ab[Field.position+1];
                                Record.AddValue(zenlelixFs2ToFloat(buff));
                                break;
                            case TOB1DataType.ULONG:
                                tmpUInt = BitConverter.ToUInt32(ab, Field.position); //This gets passed to Record.AddValue below.
                                Record.AddValue(tmpUInt);
                                //Handle TmStamp/SECONDS field because we need to add subseconds. TmStamp moves to index 0 when reading header. SECONDS will be at index 0 until part way through data record read.
                                if (i == 0 && Field.Name.Equals("SECONDS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //TmStamp is 8 bytes. SECONDS only has 4. Need to add subseconds manually.
                                    DateTime RecordTime = Conversion.SecsSinceJan1990ToDateTime(tmpUInt);
                                    // When the columns are not combined, the 4 bytes after SECONDS
                                    // are the nanoseconds column. They are added to the time as
                                    // ticks, while SECONDS itself stays in Values as a uint.
                                    long subSecondTicks = Conversion.nsToTicks(BitConverter.ToUInt32(ab, Field.position + 4));
                                    RecordTime = RecordTime.AddTicks(subSecondTicks);
                                    Record.TimeStamp = RecordTime;
                                }
                                break;
                            case TOB1DataType.LONG:
                                Record.AddValue(BitConverter.ToInt32(ab, Field.position));
                                break;
                            case TOB1DataType.SecNano:
                                // The first 4 bytes hold whole seconds and the next 4 hold
                                // nanoseconds, the same layout AddData writes.
                                tmpUInt = BitConverter.ToUInt32(ab, Field.position);
                                DateTime time = Conversion.SecsSinceJan1990ToDateTime(tmpUInt);
                                long subMicrosecond = Conversion.nsToTicks(BitConverter.ToUInt32(ab, Field.position+4));
                                time = time.AddTicks(subMicrosecond);
                                Record.AddValue(time);
                                // Only a SecNano field at index 0 named TmStamp sets the record
                                // time. A SecNano column elsewhere is stored only as a value.
                                if (i == 0 && Field.Name.Equals("TmStamp", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Record.TimeStamp = time;
                                }
                                break;
                            case TOB1DataType.BOOL:
                                bool bTrue;
                                // Any nonzero byte decodes as true, which accepts the 0xFF that
                                // AddData writes.
                                if (ab[Field.position] == 0)
                                {
                                    bTrue = false;
                                }
                                else
                                {
                                    bTrue = true;
                                }
                                Record.AddValue(bTrue);
                                break;
                            case TOB1DataType.ASCII:
                                // The column has a fixed width, and the text is cut at the first
                                // NUL. For example, an ASCII(8) field holding abc plus five zero
                                // bytes yields "abc".
                                s = Encoding.ASCII.GetString(ab, Field.position, Field.DataLength);
                                int idxNull = s.IndexOf("\0");
                                if (idxNull > -1)
                                {
                                    s = s.Substring(0, idxNull);
                                }
                                Record.AddValue(s);
                                break;
                            case TOB1DataType.USHORT:
                                Record.AddValue(BitConverter.ToUInt16(ab, Field.position));
                                break;
                            default:
                                throw new NotImplementedException("data type not handled: " + Field.DataType);
                        }
                    }
                    // RECORD follows TmStamp, or SECONDS and NANOSECONDS when they are kept apart.
                    Record.RecNum = (uint)Record.Values[SingleDateTimeField ? 1 : 2];
                    return Record;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the library's current data offset. Together with TotalBytes it can show how far
        /// reading has progressed.
        /// </summary>
        public void UpdateBytesRead()
        {
            CSIDFT.dft_get_data_offset_ex(fileHandle, out bytesRead);
        }

        /// <summary>
        /// Decodes a big-endian 2-byte FP2 value. Bit 15 is the sign, bits 14-13 give how many
        /// times to divide by ten, and bits 12-0 give the magnitude. For bytes 0x44, 0xD2: the word
        /// is 0x44D2, the multiplier is 2 and the magnitude is 0x04D2 = 1234, so the result is
        /// 12.34.
        /// </summary>
        private float zenlelixFs2ToFloat(byte[] buff)
        {
            UInt16 i2;
            bool bNegative;
            UInt16 iValue;
            UInt16 iMultiplier;
            double flValue;

            /*
           ** First, convert it to an unsigned int for easy manipulation.
           */
            i2 = (UInt16)((buff[0] << 8) + buff[1]);

            /*
           ** Check to see if the top bit is set, specifying a negative value.
           */
            if ((i2 & 0x8000) != 0)
                bNegative = true;
            else
                bNegative = false;

            /*
           ** Get the data value - that is, the bottom 13 bits.
           */
            iValue = (UInt16)(i2 & 0x1FFF);

            /*
           ** Get the multiplier - that is, the next two bits.
           */
            iMultiplier = (UInt16)((i2 & 0x6000) >> 13);

            /*
           ** Determine if it's one of the special codes.
           */
            switch (i2)
            {
                // These three words are checked against the whole value before the general decode,
                // which would read 0x1FFF as 8191.
                case 0x1FFF:
                    flValue = (float)Double.PositiveInfinity;
                    break;

                case 0x9FFF:
                    flValue = (float)Double.NegativeInfinity;
                    break;

                case 0x9FFE:
                    flValue = (float)Double.NaN;
                    break;

                default:
                    /*
                   ** Convert the given "whole number" to its floating point equivalent.
                   */
                    flValue = (float)iValue;

                    /*
                   ** Now divide that number by 10 "iMultiplier" times to turn it into the number which
                   ** was binary logged.
                   */
                    for (UInt16 i = 0; (iValue != 0) && (i < iMultiplier); i++)
                    {
                        // A zero magnitude skips the division, and the sign check below keeps it
                        // from becoming -0.
                        flValue = flValue / (float)10.0;
                    }

                    /*
                   ** Finally, account for the original number's sign. If the value is zero,
                   ** we want to set flValue to zero, but not negative.
                   */
                    if (bNegative && (iValue != 0))
                        flValue = (float)-flValue;
                    break;

            }

            return (float)flValue;
        }

        /// <summary>
        /// Chooses the most decimal places the magnitude allows: below 8 gives three, below 80 two,
        /// below 800 one, and below 7999 none. For 12.34 the multiplier is 0x4000 and wValue is
        /// (ushort)(1234.0 + 0.5) = 1234 = 0x04D2, giving 0x44D2. zenlelixFs2ToFloat decodes that
        /// back to 12.34. The sign is stripped first, so rounding adds 0.5 to the magnitude only.
        /// </summary>
        private FP2 doubleToFP2(double value)
        {
            FP2 fp2;
            bool negative;
            ushort iMultiplier = 0;
            ushort wValue;

            if (value < 0)
            {
                negative = true;
                value *= -1;
            }
            else
                negative = false;

            if (value < 800.0)
            {
                if (value < 8.0)
                {
                    iMultiplier = (ushort)0x6000;
                    wValue = (ushort)(value * 1000 + 0.5);
                }
                else if (value < 80.0)
                {
                    iMultiplier = (ushort)0x4000;
                    wValue = (ushort)(value * 100 + 0.5);
                }
                else
                {
                    iMultiplier = (ushort)0x2000;
                    wValue = (ushort)(value * 10 + 0.5);
                }
            }
            else if (value < 7999.0)
            {
                iMultiplier = 0x0000;
                wValue = (ushort)(value + 0.5);
            }
            else
                wValue = 0x1F3F;

            wValue |= iMultiplier;
            if (negative)
                wValue |= (ushort)0x8000;

            // Stored high byte first, matching the order zenlelixFs2ToFloat rebuilds the word in.
            fp2.a = (byte)((wValue & 0xFF00) >> 8);
            fp2.b = (byte)(wValue & 0xFF);

            return fp2;
        }

        /// <summary>
        /// Builds a header from the current properties and Fields, then opens a stream handle that
        /// replaces fileHandle. Fields must be set first, because buildHeader reads Fields.Count.
        /// </summary>
        public CSIDFT.dft_open_file_results dft_open_app_stream()
        {
            StringBuilder sb = buildHeader(CSIDFT.dft_get_file_type_results.dft_type_toa5);
            return CSIDFT.dft_open_app_stream(out fileHandle, sb.ToString(), (uint)sb.Length);
        }

        /// <summary>
        /// Encodes values in Fields order using the machine's byte order for multi-byte types. Each
        /// value must be boxed as exactly the type its field expects, or the unboxing cast throws.
        /// ASCII strings are cut or zero-padded to DataLength. GetBuffer
        /// can hold unused bytes past ms.Length, so the length passed is what limits the data.
        /// </summary>
        public CSIDFT.dft_add_stream_data_results AddData(Record rec)
        {
            byte[] ab;
            FP2 fp2;
            MemoryStream ms = new MemoryStream();
            // The same index reads rec.Values and Fields, so a record must not hold more values
            // than there are fields.
            for (int i = 0; i < rec.Values.Count; i++)
            {
                object oRecValue = rec.Values[i];
                switch (Fields[i].DataType)
                {
                    case TOB1DataType.IEEE4L:
                    case TOB1DataType.IEEE4:
                        ab = BitConverter.GetBytes((float)oRecValue);
                        ms.Write(ab, 0, 4);
                        break;
                    case TOB1DataType.IEEE8:
                        ab = BitConverter.GetBytes((double)oRecValue);
                        ms.Write(ab, 0, 8);
                        break;
                    case TOB1DataType.FP2:
                        // An FP2 value must be boxed as a float; it is widened to double for
                        // encoding.
                        fp2 = doubleToFP2((float)oRecValue);
                        ms.WriteByte(fp2.a);
                        ms.WriteByte(fp2.b);
                        break;
                    case TOB1DataType.ULONG:
                        ab = BitConverter.GetBytes((uint)oRecValue);
                        ms.Write(ab, 0, 4);
                        break;
                    case TOB1DataType.LONG:
                        ab = BitConverter.GetBytes((int)oRecValue);
                        ms.Write(ab, 0, 4);
                        break;
                    case TOB1DataType.SecNano:
                        DateTime tmp = (DateTime)oRecValue;
                        // Written as whole seconds, then subsecond nanoseconds, 4 bytes each, the
                        // layout ReadNextRecord decodes for SecNano.
                        ab = BitConverter.GetBytes(Conversion.DateTimeToSecondsSinceJan1990(tmp));
                        ms.Write(ab, 0, 4);
                        ab = BitConverter.GetBytes((uint)Conversion.SubsecondNsFromDateTime(tmp));
                        ms.Write(ab, 0, 4);
                        break;
                    case TOB1DataType.BOOL:
                        // Writes the first byte of an int's bytes in machine order. On a
                        // little-endian machine that byte is 0xFF for true and 0x00 for false.
                        if ((bool)oRecValue == true)
                            ms.Write(BitConverter.GetBytes(0xff), 0, 1);
                        else
                            ms.Write(BitConverter.GetBytes(0x00), 0, 1);
                        break;
                    case TOB1DataType.ASCII:
                        ab = Encoding.ASCII.GetBytes((string)oRecValue);
                        // Array.Resize truncates or pads with zeros. "abc" in an ASCII(8) field
                        // becomes 3 bytes of text plus 5 zero bytes.
                        Array.Resize(ref ab, Fields[i].DataLength);
                        ms.Write(ab, 0, ab.Length);
                        break;
                    case TOB1DataType.USHORT:
                        ab = BitConverter.GetBytes((ushort)oRecValue);
                        ms.Write(ab, 0, 2);
                        break;
                    default:
                        throw new NotImplementedException("data type not handled: " + Fields[i].DataType);
                }
            }
            return CSIDFT.dft_add_stream_data(fileHandle, ms.GetBuffer(), (uint)ms.Length);
        }

        /// <summary>
        /// Writes the same layout readFileHeader parses: one line of eight metadata values, then
        /// lines of names, units, processes and type names. Each line ends in CR LF, and there is
        /// no comma after the last value of a line.
        /// </summary>
        private StringBuilder buildHeader(CSIDFT.dft_get_file_type_results fileType)
        {
            TOB1Field field;
            StringBuilder sb;
            sb = new StringBuilder();


            // write file format
            writeCSVString(ref sb, "TOB1", true);

            // write station name
            writeCSVString(ref sb, StationName, true);

            // write station model
            writeCSVString(ref sb, Model, true);

            // write station serial number
            writeCSVString(ref sb, SerialNumber, true);

            // write station OS 
            writeCSVString(ref sb, OSVersion, true);

            // write program name
            writeCSVString(ref sb, ProgramName, true);

            // write program or logger signature
            writeCSVString(ref sb, ProgramSignature, true);

            // write table name
            writeCSVString(ref sb, TableName, false);

            writeEOLChars(ref sb);

            // write table field names
            for (int i = 0; i < Fields.Count; i++)
            {
                field = Fields[i];
                writeCSVString(ref sb, field.Name, i < Fields.Count - 1);
            }

            writeEOLChars(ref sb);

            // write units
            for (int i = 0; i < Fields.Count; i++)
            {
                field = Fields[i];
                writeCSVString(ref sb, field.Units, i < Fields.Count - 1);
            }
            writeEOLChars(ref sb);

            // write process
            for (int i = 0; i < Fields.Count; i++)
            {
                field = Fields[i];
                writeCSVString(ref sb, field.Process, i < Fields.Count - 1);
            }

            // write end line
            writeEOLChars(ref sb);
            // write datatypes
            for (int i = 0; i < Fields.Count; i++)
            {
                field = Fields[i];
                writeCSVString(ref sb, tOB1DataTypeToString(field.DataType, field.DataLength), i < Fields.Count - 1);
            }
            writeEOLChars(ref sb);

            return sb;

        }

        /// <summary>
        /// The reverse of stringToTOB1DataType. ASCII carries its length, as in ASCII(16), so that
        /// parsing recovers DataLength.
        /// </summary>
        private String tOB1DataTypeToString(TOB1DataType TOB1DataType, int dataLength)
        {
            switch (TOB1DataType)
            {
                case TOB1DataType.IEEE4L:
                    return "IEEE4L";
                case TOB1DataType.IEEE4:
                    return "IEEE4";
                case TOB1DataType.IEEE8:
                    return "IEEE8";
                case TOB1DataType.FP2:
                    return "FP2";
                case TOB1DataType.ULONG:
                    return "ULONG";
                case TOB1DataType.LONG:
                    return "LONG";
                case TOB1DataType.SecNano:
                    return "SecNano";
                case TOB1DataType.BOOL:
                    return "BOOL";
                case TOB1DataType.ASCII:
                    return "ASCII(" + dataLength.ToString() + ")";
                case TOB1DataType.USHORT:
                    return "USHORT";
                case TOB1DataType.SHORT:
                    return "SHORT";
                default:
                    throw new NotImplementedException("dataType is not implemented: " + TOB1DataType.ToString());
            }

        }

        /// <summary>
        /// Formats the header in the requested format and options. On success it returns
        /// get_buffer's result, 1 with a buffer or 0 with null; any other format result throws with
        /// its code.
        /// </summary>
        public int GetHeader(out byte[] buffer, out uint bufferSize, CSIDFT.dft_output_types outputFormat, CSIDFT.dft_format_options formatOptions)
        {
            CSIDFT.dft_format_results f = CSIDFT.dft_format_data_file_header(fileHandle, (int)outputFormat, (uint)formatOptions);
            if (f == CSIDFT.dft_format_results.dft_format_success)
            {
                return CSIDFT.get_buffer(fileHandle, out buffer, out bufferSize);
            }
            else
            {
                throw new Exception("Error formatting header.  Error code: " + f.ToString());
            }
        }

        /// <summary>
        /// Seeks with a requested offset of 0, then reads and formats one record in the requested
        /// format. The same variable serves as both the requested and the returned offset. A seek
        /// result other than 1, a failed read or a failed format each throws with its code.
        /// </summary>
        public int GetData(out byte[] dataBuffer, out uint dataBufferSize, CSIDFT.dft_output_types output_format, uint format_options)
        {
            ulong actual_offset = 0;
            int svr = CSIDFT.dft_seek_data_ex(fileHandle, ref actual_offset, ref actual_offset);
            if (svr == 1)
            {
                CSIDFT.dft_read_record_results res = CSIDFT.get_next_record(fileHandle);
                if (res == CSIDFT.dft_read_record_results.dft_read_success)
                {
                    CSIDFT.dft_format_results f = CSIDFT.dft_format_record(fileHandle, (int)output_format, format_options);
                    if (f == CSIDFT.dft_format_results.dft_format_success)
                    {
                        return CSIDFT.get_buffer(fileHandle, out dataBuffer, out dataBufferSize);
                    }
                    else
                    {
                        throw new Exception("Error formatting data.  Error code: " + f.ToString());
                    }
                }
                else
                {
                    throw new Exception("Error reading data.  Error code: " + res.ToString());
                }
            }
            else
            {
                throw new Exception("Error seeking data.  Error code: " + svr.ToString());
            }
        }

        /// <summary>
        /// Seeks to data offset 0 so the next ReadNextRecord starts from there; the seek result is
        /// not checked.
        /// </summary>
        public void ResetToBeginning()
        {
            ulong seek_offset = 0;
            ulong actual_offset = 0;
            int svr = CSIDFT.dft_seek_data_ex(fileHandle, ref seek_offset, ref actual_offset);
        }

        /// <summary>
        /// Positions at the newest record and reads it through ReadNextRecord. Returns null if the
        /// seek returns 0 or the read fails.
        /// </summary>
        public Record GetLastRecord()
        {
            Record rec = null;
            ulong actual_offset = 0;
            if (CSIDFT.dft_seek_newest(fileHandle, ref actual_offset) != 0)
            {
                rec = ReadNextRecord();
            }
            return rec;
        }

        public CSIDFT.dft_get_file_type_results GetFileType()
        {
            return CSIDFT.dft_get_file_type(fileHandle);
        }
    }

    /// <summary>
    /// Describes one column of a record: its type, its byte length and where it starts.
    /// </summary>
    public class TOB1Field
    {
        public TOB1DataType DataType;
        public int DataLength;
        public string Name { get; set; }
        public string Process { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// Byte offset of the value from the start of a formatted record, set in readFileHeader as
        /// the sum of the preceding lengths.
        /// </summary>
        public int position;

        public TOB1Field()
        {
        }

        public TOB1Field(TOB1Field field) : this()
        {
            Name = field.Name;
            Process = field.Process;
            Units = field.Units;
            DataType = field.DataType;
            DataLength = field.DataLength;
            position = field.position;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The GetType check makes an instance of a subclass unequal to a base instance. Beyond
        /// reference equality, Name, DataLength, DataType and Process must match, while Units and
        /// position are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            if (base.Equals(obj))
                return true;

            TOB1Field otherField = obj as TOB1Field;

            return Name == otherField.Name &&
                   DataLength == otherField.DataLength &&
                   DataType == otherField.DataType &&
                   Process == otherField.Process;
        }

        public override int GetHashCode()
        {
            // Uses only DataType and DataLength, both of which Equals compares, so equal fields
            // always get equal hash codes.
            return DataType.GetHashCode() ^ DataLength.GetHashCode();
        }
    }
}
