/*
 * Reads a data file through the CSIDFT calls and turns its records into Record objects. OpenFile
 * opens the file, optionally also passing a second file name, and asks CSIDFT to render the header
 * as TOB1 text. It parses the environment, names, units, processes and data types into Fields,
 * giving each field its byte offset in a TOB1 record. ReadNextRecord has each record rendered as
 * TOB1 binary and decodes every field at its offset. CloseFile closes the handle and clears the
 * parsed state.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZENLELIX.Tools
{
	public class TableFileReader
	{
		private const int CR = 13;
		private const int LF = 10;
		private const int NS_PER_TICK = 100;

        private string filename;
        private string tdfFilename;
        public CSIDFT.dft_get_file_type_results FileType;

        public string StationName;
        public string Model;
        public string SerialNumber;
        public string OSVersion;
        public string ProgramName;
        public string ProgramSignature;
        public string TableName;

        public List<TOB1Field> Fields;

        public string Filename { get { return filename; } }
        public string TDFFilename { get { return tdfFilename; } }


        /// <summary>
        /// Zero means no file is open, and ReadNextRecord then returns null.
        /// </summary>
        private uint fileHandle;
		private long totalBytes;
		private long bytesRead;

		public long TotalBytes { get { return totalBytes; } }
		public long BytesRead { get { return bytesRead; } }


        public TableFileReader()
		{
			Reset();
		}

		private void Reset()
		{
			StationName="";
            Model = "";
            SerialNumber ="";
			OSVersion = "";
			ProgramName ="";
			ProgramSignature ="";
            TableName = "";

            Fields = null;
			totalBytes = 0;
			bytesRead = 0;
			fileHandle = 0;
			FileType = CSIDFT.dft_get_file_type_results.dft_type_unknown;
        }

        public CSIDFT.dft_open_file_results OpenFile(string filename, string tdfFilename)
		{
			TOB1Field tob1Field;

			byte[] pb;
			UInt32 cBytes; // number of bytes returned in pb buffer
			int i = 0;
			int j = 0;
			int offset = 0;
			CSIDFT.dft_open_file_results status;

            Fields = null;

            this.filename = filename;
			this.tdfFilename = tdfFilename;

			// An empty tdfFilename selects dft_open_file; any other value is passed to
			// dft_open_file_ex.
			if (tdfFilename == "")
			{
				status = CSIDFT.dft_open_file(out fileHandle, filename);
			}
			else
			{
				status = CSIDFT.dft_open_file_ex(out fileHandle, filename, tdfFilename, 0);
			}

			if (status == CSIDFT.dft_open_file_results.dft_open_success)
			{
				FileType = CSIDFT.dft_get_file_type(fileHandle);

				CSIDFT.dft_get_data_len_ex(fileHandle, out totalBytes);

				Fields=new List<TOB1Field>();

				// Both time and record-number options are requested. The check after parsing
				// throws unless SECONDS, NANOSECONDS and RECORD are the first three fields.
				CSIDFT.dft_format_data_file_header(fileHandle, (int)CSIDFT.dft_output_types.dft_output_tob1, (uint)CSIDFT.dft_format_options.dft_options_include_time | (uint)CSIDFT.dft_format_options.dft_options_include_record_no);
				CSIDFT.get_buffer(fileHandle, out pb, out cBytes);

				i = 0;

				// read the second line of the file header
				ReadCSVString(ref pb, ref i);
				// The value read just before is discarded; the next seven fill these fields in
				// order.
				StationName=ReadCSVString(ref pb,ref i);
                Model = ReadCSVString(ref pb, ref i);
                SerialNumber = ReadCSVString(ref pb, ref i);
				OSVersion = ReadCSVString(ref pb, ref i);
				ProgramName = ReadCSVString(ref pb, ref i);
				ProgramSignature = ReadCSVString(ref pb, ref i);
				TableName=ReadCSVString(ref pb,ref i);

                // the third line contains the names of the fields in this table.
				// skip the CR, LF
				i++; 
                // ReadCSVString leaves i on the CR, so these two steps move i to the first byte of
                // the next line.
                i++; 
				while( (i < cBytes) && (pb[i] != CR) )
				{
					string fieldName = ReadCSVString(ref pb, ref i);
					// Empty names add no field. The later lines are matched to Fields by count,
					// and values beyond Fields.Count are read and discarded.
					if(!fieldName.Equals(""))
                    {
                        tob1Field = new TOB1Field();
                        tob1Field.Name = fieldName;

						Fields.Add(tob1Field);
					}
				}

				// read the 4th line of the file header
				i++; 
                i++; 
				j = 0;
				while( (i<cBytes) && (pb[i] != CR) )
				{
					string units = ReadCSVString(ref pb, ref i);
					if(j<Fields.Count)
					{
						Fields[j].Units = units;
						j++;
					}
				}

				// read the 5th line of the file header
				i++; 
                i++; 
				j = 0;
				while( (i<cBytes) && (pb[i] != CR) )
				{
					string process = ReadCSVString(ref pb, ref i);
					if (j < Fields.Count)
					{
						Fields[j].Process = process;
						j++;
					}
				}

				// read the 6th line of the file header to get the data type of each field
				i++; 
                i++;
				j = 0;
				offset = 0;

				while( (i<cBytes) && (pb[i] != CR) )
				{
					// Read with allowArrayNotation false, so "ASCII(20)" arrives as "ASCII_20".
					string dataType = ReadCSVString(ref pb, ref i, false);
					if(j<Fields.Count)
					{
						// Offsets are the running sum of sizes: SECONDS, NANOSECONDS and RECORD as
						// ULONG sit at 0, 4 and 8, and a following IEEE4 at 12.
						stringToTOB1DataType(dataType, ref Fields[j].DataType, ref Fields[j].DataLength);
						Fields[j].position = offset;
						offset += Fields[j].DataLength;
						j++;
					}
				}

				// make sure we have the timestamp fields
				if(!Fields[0].Name.Equals("SECONDS") || !Fields[1].Name.Equals("NANOSECONDS") || !Fields[2].Name.Equals("RECORD"))
					throw new Exception("Data file is missing timestamp and/or record number column(s).");

				// remove seconds and nanoseconds
				Fields.RemoveAt(0);
				// With SECONDS removed, the NANOSECONDS entry becomes one 8-byte SecNano field at
				// offset 0, covering both halves. RECORD stays at index 1 with offset 8, and later
				// offsets are unchanged.
				Fields[0].Name = "TmStamp";
				Fields[0].Units = "";
				Fields[0].Process = "";
				Fields[0].position = 0;
				Fields[0].DataType = TOB1DataType.SecNano;
				Fields[0].DataLength = 8;
			}

			return status;
		}

		/// <summary>
		/// Fields and the header values are cleared as well, so OpenFile must run again before
		/// reading.
		/// </summary>
		public void CloseFile()
		{
			CSIDFT.dft_close_file(fileHandle);
			Reset();
		}

		/// <summary>
		/// Reads one value from i to the next comma outside quotes and parentheses, or to CR, then
		/// decodes it as UTF-8. After a comma, i points past it; at CR, i stays on the CR. Quotes
		/// are dropped and '~' becomes '_'. With allowArrayNotation false, '(' and enclosed commas
		/// become '_' and ')' is dropped, so "A(1,2)" gives "A_1_2". Multi-byte UTF-8 bytes match
		/// no delimiter and pass through unchanged.
		/// </summary>
		private string ReadCSVString(ref byte[] pb, ref int i, bool allowArrayNotation = true)
		{
			List<byte> list = new List<byte>();
			char c = '\0';
			bool inParenthesis = false;
			bool inQuote = false;

			c = (char)pb[i]; //first character

			while (c != CR)
			{
				switch (c)
				{
					case '(':
						inParenthesis = true;
						if (allowArrayNotation)
							list.Add(pb[i]);
						else
							list.Add((byte)'_');
						break;
					case ')':
						inParenthesis = false;
						if (allowArrayNotation)
							list.Add(pb[i]);
						break;
					case '\"':
						inQuote = !inQuote;
						break;
					case '~':
						list.Add((byte)'_');
						break;
					case ',':
						if (inParenthesis || inQuote)
						{
							if (allowArrayNotation)
								list.Add(pb[i]);
							else
								list.Add((byte)'_');
						}
						else
						{
							++i;
							return Encoding.UTF8.GetString(list.ToArray());
						}
						break;
					default:
						list.Add(pb[i]);
						break;
				}
				++i;
				c = (char)pb[i];
			} //while
			return Encoding.UTF8.GetString(list.ToArray());
		}

		/// <summary>
		/// Sets the type and its byte size. For ASCII the size is the number after '(' or '_'. For
		/// "ASCII_20", '_' is at index 5 and the end at length 8, so Substring(6, 2) gives 20. Any
		/// other unlisted type throws NotImplementedException out of OpenFile.
		/// </summary>
		private void stringToTOB1DataType(string dataType, ref TOB1DataType tob1DataType, ref int dataLength)
		{
			if (dataType.StartsWith("ASCII"))
			{
				// there are two forms: ASCII_25 means 25 character string; ASCII(20) means one string with 20 characters
				int openParen = dataType.IndexOf('(');
				int closeParen;
				if (openParen == -1)
				{
					openParen = dataType.IndexOf('_');
					closeParen = dataType.Length; // the string ends so since there is no close paren, use the length
				}
				else
				{
					closeParen = dataType.IndexOf(')');
				}

				string str = dataType.Substring(openParen + 1, (closeParen - openParen - 1));
				dataLength = Int32.Parse(str);
				tob1DataType = TOB1DataType.ASCII;
			}
			else switch (dataType)
				{
					case "IEEE4L": dataLength = 4; tob1DataType = TOB1DataType.IEEE4L; break;
					case "IEEE4": dataLength = 4; tob1DataType = TOB1DataType.IEEE4; break;
					case "FP2": dataLength = 2; tob1DataType = TOB1DataType.FP2; break;
					case "ULONG": dataLength = 4; tob1DataType = TOB1DataType.ULONG; break;
					case "LONG": dataLength = 4; tob1DataType = TOB1DataType.LONG; break;
					case "SecNano": dataLength = 8; tob1DataType = TOB1DataType.SecNano; break;
					case "BOOL": dataLength = 1; tob1DataType = TOB1DataType.BOOL; break;
					case "BOOL8": dataLength = 1; tob1DataType = TOB1DataType.BOOL8; break;
					case "USHORT": dataLength = 2; tob1DataType = TOB1DataType.USHORT; break;
					case "IEEE8": dataLength = 8; tob1DataType = TOB1DataType.IEEE8; break;

					default:
						throw new NotImplementedException("dataType is not implemented: " + dataType.ToString());
				}
		}

		/// <summary>
		/// Returns null when no file is open or the next record cannot be read. Values are added in
		/// Fields order, each read at its field's offset in machine byte order.
		/// </summary>
		public Record ReadNextRecord()
		{
            byte[] pb;
			UInt32 cBytes;
			Record record = null;

			if(fileHandle>0 && CSIDFT.get_next_record(fileHandle)== CSIDFT.dft_read_record_results.dft_read_success)
			{
				// Get the record.
				CSIDFT.dft_format_record(fileHandle, (int)CSIDFT.dft_output_types.dft_output_tob1, (uint)CSIDFT.dft_format_options.dft_options_include_time | (uint)CSIDFT.dft_format_options.dft_options_include_record_no);
				CSIDFT.get_buffer(fileHandle, out pb, out cBytes);

				record = new Record();

				for (int i = 0; i < Fields.Count; i++)
				{
					TOB1Field tob1Field = Fields[i];
					switch (tob1Field.DataType)
					{
						case TOB1DataType.IEEE4L:
							record.AddValue(BitConverter.ToSingle(pb, tob1Field.position));
							break;
						case TOB1DataType.IEEE4:
                            record.AddValue(BitConverter.ToSingle(pb, tob1Field.position));
							break;
						case TOB1DataType.IEEE8:
                            record.AddValue(BitConverter.ToDouble(pb, tob1Field.position));
							break;
						case TOB1DataType.FP2:
							byte[] fp2 = new byte[2];
							fp2[0] = pb[tob1Field.position];
							fp2[1] = pb[tob1Field.position + 1];
							record.AddValue(zenlelixFs2ToFloat(fp2));
							break;
						case TOB1DataType.ULONG:
                            record.AddValue(BitConverter.ToUInt32(pb, tob1Field.position));
							break;
						case TOB1DataType.LONG:
							record.AddValue(BitConverter.ToInt32(pb, tob1Field.position));
							break;
						case TOB1DataType.SecNano:
							{
								// Whole seconds since 1990 come from the first four bytes and
								// nanoseconds from the next four.
								DateTime dt = ZENLELIX.Tools.Conversion.SecsSinceJan1990ToDateTime(BitConverter.ToUInt32(pb, tob1Field.position));
								long ticks = ZENLELIX.Tools.Conversion.nsToTicks(BitConverter.ToUInt32(pb, tob1Field.position + 4)); // otherwise the fractions of the mS will be lost
								dt = dt.AddTicks(ticks);
								if (i == 0) // use the timestamp as the record's timestamp
									record.TimeStamp = dt;
								record.AddValue(dt);
								break;
							}
							
						case TOB1DataType.BOOL:
						case TOB1DataType.BOOL8:
							bool bVal;
							if (pb[tob1Field.position] == 0)
							{
								bVal = false;
							}
							else
							{
								bVal = true;
							}
							record.AddValue(bVal);
							break;
						case TOB1DataType.ASCII:
							// The whole fixed-width field is decoded and then cut at the first
							// NUL, dropping the padding.
							string str = System.Text.Encoding.UTF8.GetString(pb, tob1Field.position, tob1Field.DataLength);
                            // remove nulls from string if any
                            int index = str.IndexOf("\0");
                            if(index > -1)
                                str = str.Substring(0, index);
							record.AddValue(str);
							break;
						case TOB1DataType.USHORT:
                            record.AddValue(BitConverter.ToUInt16(pb, tob1Field.position));
							break;
						default:
							throw new NotImplementedException("data type not handled: " + tob1Field.DataType);
					}
				}

                // After OpenFile's rearranging, index 1 is RECORD, read as ULONG. The boxed value
                // is therefore a uint and the cast unboxes it.
                record.RecNum = (uint)record.Values[1];

				return record;
			}

			return null;
		}

		/// <summary>
		/// BytesRead changes only through this call, not through ReadNextRecord.
		/// </summary>
		public void UpdateBytesRead()
		{
			CSIDFT.dft_get_data_offset_ex(fileHandle, out bytesRead);
		}

		/// <summary>
		/// Decodes a 2-byte big-endian value. Bit 15 is the sign, bits 13-14 the number of decimal
		/// places (0-3) and the low 13 bits the mantissa. For 0x44, 0xD2 the value is 0x44D2: sign
		/// clear, places (0x4000 &gt;&gt; 13) = 2, mantissa 0x4D2 = 1234, giving 1234 / 10 / 10 =
		/// 12.34. 0x1FFF, 0x9FFF and 0x9FFE decode as +infinity, -infinity and NaN.
		/// </summary>
		float zenlelixFs2ToFloat(byte[] buff)
		{
			UInt16 val;

			// combine the upper and lower halves of the short int
			//  make sure the value stays in 16 bits!
			val = (UInt16)((buff[0] << 8) + buff[1]);
			bool negative = (val & 0x8000) != 0;
			UInt16 mantissa = (UInt16)(val & 0x1FFF);
			UInt16 exp = (UInt16)((val & 0x6000) >> 13);

			double result;
			if (val == 0x1FFF)
				result= float.PositiveInfinity;
			else if (val == 0x9FFF)
				result=float.NegativeInfinity;
			else if (val == 0x9FFE)
				result= float.NaN;
			else // normal value
			{
				result= (float)(mantissa);
				for (UInt16 i = 0; (mantissa != 0) && (i < exp); i++) // we need to divide by ten, and stop if the mantissa goes to zero to avoid a divide by zero exception
					result /= (float)10.0;

				// A zero mantissa stays positive, so negative zero is never returned.
				if(negative && (mantissa > 0) )
					result *= -1;
			}

			return (float)result;
		}
	}
}
