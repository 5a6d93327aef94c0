using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Managed declarations for the native CSIDFT.DLL data file library, plus wrappers that turn
    /// .NET strings into null-terminated UTF-8 buffers before handing them to native code.
    /// </summary>
    public class CSIDFT
    {

        #region DFTAPI Enums

        public enum dft_open_file_results
        {
            dft_open_success = 1,
            dft_open_unknown_error = 0,
            dft_open_failed = -1,
            dft_open_unknown_file_type = -2,
            dft_open_file_corrupt = -3
        };

        public enum dft_get_file_type_results
        {
            [System.ComponentModel.Description("unknown")]
            dft_type_unknown = 0,    //Initial value
            [System.ComponentModel.Description("invalid file handle")]
            dft_type_invalid_handle = -2, //The csidft oject handle was not valid.
            [System.ComponentModel.Description("TOACI1")]
            dft_type_toaci1 = 1, //The current file is a TOACI1 file.
            [System.ComponentModel.Description("TOA5")]
            dft_type_toa5 = 2, //The current file is a TOA5 file.
            [System.ComponentModel.Description("TOB1")]
            dft_type_tob1 = 3, //The current file is a TOB1 file.
            [System.ComponentModel.Description("TOB2")]
            dft_type_tob2 = 4, //The current file is a TOB2 file.
            [System.ComponentModel.Description("TOB3")]
            dft_type_tob3 = 5, //The current file is a TOB3 file.
            [System.ComponentModel.Description("CSIXML")]
            dft_type_csixml = 6 //The current file is a CSIXML file.
        };

        public enum dft_output_types
        {
            [System.ComponentModel.Description("TOACI1")]
            dft_output_toaci1 = 1,	// Formats the output as a TOACI1 file.
            [System.ComponentModel.Description("TOA5")]
            dft_output_toa5 = 2,	// Formats the output as a TOA5 file.
            [System.ComponentModel.Description("TOB1")]
            dft_output_tob1 = 3,	// Formats the output as a TOB1 file.
            [System.ComponentModel.Description("CSIXML")]
            dft_output_csixml = 6,	// Formats the output as an ZENLELIX XML file.
            [System.ComponentModel.Description("CSV")]
            dft_output_custom_csv = 7	// Formats the output in CSV but the fields in the data must be in the right order.
        };

        public enum dft_format_options
        {
            dft_options_include_record_no = 2,	// Include record number (if available) when formatting records.
            dft_options_include_time = 1,	// Include timestamp when formatting records.
            dft_options_include_xml_value_name = 4	// When formatting records as XML do not include the name of the node in the output.
        };

        public enum dft_format_results
        {
            dft_format_unknown_error = 0,
            dft_format_invalid_file = -1,
            dft_format_unsupported_type = -2,
            dft_format_no_record = -3,
            dft_format_success = 1,
        };

        public enum dft_read_record_results
        {
            dft_read_unknown_failure = 0,
            dft_read_invalid_handle = -1,
            dft_read_parse_failure = -2,
            dft_read_end_of_file = -3,
            dft_read_success = 1
        };

        public enum dft_add_stream_data_results
        {
            dft_add_success = 1,		// Success!
            dft_add_unknown_failure = 0,		// An unknown failure occurred.
            dft_add_invalid_handle = -1,		// The csidft objet handle was not valid.
            dft_add_invalid_file_type = -2,		// The csidft objet does not represent a FileBuffer data file.
            dft_add_wrong_size_buff = -3,		// The size of the data added to the csidft object was not the right size. Look at the output table section of the FileBuffer data files.
            dft_add_unknown_error = -4		// An unknown failure occurred in the constructor because it being passsed a NULL handle.
        };

        #endregion

        #region DFTAPI Methods

        /// <summary>
        /// Handles returned by the native library are plain uint values; callers must pass the same
        /// handle to later calls and release it with dft_close_file.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        unsafe extern private static dft_open_file_results dft_open_file(out uint csidft_handle, char* file_name);
        [DllImport("CSIDFT.DLL")]
        unsafe extern private static dft_open_file_results dft_open_file_ex(out uint csidft_handle, char* filename, char* tdf_filename, uint array_id);
        [DllImport("CSIDFT.DLL")]
        extern public static void dft_close_file(uint csidft_handle);
        [DllImport("CSIDFT.DLL")]
        extern public static int dft_get_data_len_ex(uint csidft_handle, out long data_length);
        [DllImport("CSIDFT.DLL")]
        extern public static int dft_get_data_offset_ex(uint csidft_handle, out long data_offset);
        [DllImport("CSIDFT.DLL")]
        extern public static dft_get_file_type_results dft_get_file_type(uint csidft_handle);
        [DllImport("CSIDFT.DLL")]
        extern public static dft_format_results dft_format_data_file_header(uint csidft_handle, int output_format, uint format_options);
        [DllImport("CSIDFT.DLL")]
        extern public static dft_format_results dft_format_record(uint csidft_handle, int output_format, uint format_options);

        /// <summary>
        /// The returned pointer refers to memory owned by the native library, so the bytes must be
        /// copied out before the next call on the same handle replaces them.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        unsafe extern public static int dft_get_format_buffer(uint csidft_handle, out void* format_buffer, out uint format_buffer_len);

        /// <summary>
        /// The out parameters receive file and remove marks, the timestamp and the record number of
        /// the record just read; callers that only need the result code can use get_next_record.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        extern public static dft_read_record_results dft_read_next_record(uint csidft_handle, out int file_mark_after_record, out int remove_mark_after_record, out long record_time_stamp, out uint record_no);

        [DllImport("CSIDFT.DLL")]
        extern public static void dft_set_null_values(uint csidft_handle, long record_timestamp, uint record_number);
        [DllImport("CSIDFT.DLL")]
        extern public static dft_format_results dft_format_data_file_footer(uint csidft_handle, int output_format, uint format_options);

        /// <summary>
        /// The header text is passed as a null-terminated UTF-8 buffer, and tob1_length gives its
        /// size in bytes.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        unsafe extern private static dft_open_file_results dft_open_app_stream(out uint csidft_handle, char* tob1_header, uint tob1_length);

        /// <summary>
        /// The byte array is marshalled as a pointer to its first element, so tob1_length alone
        /// tells the native side how many bytes are valid.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        extern public unsafe static dft_add_stream_data_results dft_add_stream_data(uint csidft_handle,
                                     [MarshalAs(UnmanagedType.LPArray)]
															byte[] tob1_data,
                                     uint tob1_length);
        /// <summary>
        /// Both offsets are passed by reference, so the native call can read the requested offset
        /// and write back the offset it actually reached.
        /// </summary>
        [DllImport("CSIDFT.DLL")]
        extern unsafe public static int dft_seek_data_ex(uint csidft_handle, ref ulong seek_offset, ref ulong actual_offset);

        [DllImport("CSIDFT.DLL")]
        extern unsafe public static int dft_seek_newest(uint csidft_handle, ref ulong actual_offset);

        #endregion

        #region Wrappers
        /// <summary>
        /// Converts the file name to a null-terminated UTF-8 buffer on the unmanaged heap before
        /// calling the native open.
        /// </summary>
        public unsafe static dft_open_file_results dft_open_file(out uint csidft_handle, string file_name)
        {
            char* pFilename;
            pFilename = GetUnmanagedUTF8String(file_name);
            return dft_open_file(out csidft_handle, pFilename);
        }

        /// <summary>
        /// Both paths are converted to separate unmanaged UTF-8 buffers; array_id is passed through
        /// to the native call unchanged.
        /// </summary>
        public unsafe static dft_open_file_results dft_open_file_ex(out uint csidft_handle, string filename, string tdf_filename, uint array_id)
        {
            char* pFilename;
            pFilename = GetUnmanagedUTF8String(filename);

            char* pTdffilename;
            pTdffilename = GetUnmanagedUTF8String(tdf_filename);

            return dft_open_file_ex(out csidft_handle, pFilename, pTdffilename, array_id);
        }

        /// <summary>
        /// Copies the native format buffer into a managed array and returns 1; if the native call
        /// returns 0, buffer is null and 0 is returned.
        /// </summary>
        public unsafe static int get_buffer(uint csidft_handle, out byte[] buffer, out uint buf_size)
        {
            void* pFormatBuffer;
            if (dft_get_format_buffer(csidft_handle, out pFormatBuffer, out buf_size) != 0)
            {
                buffer = new byte[buf_size];
                byte* pb = (byte*)pFormatBuffer;
                // Copies byte by byte because the pointer is only valid until the next native call
                // on this handle; for example, buf_size 12 gives a 12-byte array.
                for (int i = 0; i < buf_size; i++)
                {
                    buffer[i] = *pb;
                    pb++;
                }
                return 1;
            }
            else
            {
                buffer = null;
                return 0;
            }
        }

        /// <summary>
        /// Reads the next record and discards its marks, timestamp and record number, leaving only
        /// the result code.
        /// </summary>
        public static dft_read_record_results get_next_record(uint csidft_handle)
        {
            long time_stamp;
            uint rec_no;
            int filemark, removemark;
            return dft_read_next_record(csidft_handle, out filemark, out removemark, out time_stamp, out rec_no);
        }

        /// <summary>
        /// Encodes the header as UTF-8 before opening the stream, so tob1_length should give the
        /// encoded byte count, which can exceed the character count for non-ASCII text.
        /// </summary>
        public unsafe static dft_open_file_results dft_open_app_stream(out uint csidft_handle, string tob1_header, uint tob1_length)
        {
            char* pHeader;
            pHeader = GetUnmanagedUTF8String(tob1_header);
            return dft_open_app_stream(out csidft_handle, pHeader, tob1_length);
        }

        /// <summary>
        /// Allocates Length + 1 bytes on the HGlobal heap and writes a terminating zero byte,
        /// giving a C-style string. For example, "abc" takes 4 bytes. If the allocation fails, a
        /// null pointer is returned instead of throwing.
        /// </summary>
        public static unsafe char* GetUnmanagedUTF8String(string value)
        {
            // A null value throws here, before anything is allocated.
            byte[] nativeString = System.Text.Encoding.UTF8.GetBytes(value);
            IntPtr nativePointer;
            try
            {
                nativePointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(nativeString.Length + 1);
                System.Runtime.InteropServices.Marshal.Copy(nativeString, 0, nativePointer, nativeString.Length);
                System.Runtime.InteropServices.Marshal.WriteByte(nativePointer, nativeString.Length, 0);
            }
            catch
            {
                // A memory allocation failure occurred so simulate out of memory:
                nativePointer = IntPtr.Zero;
            }
            return (char*)nativePointer.ToPointer();
        }

        #endregion

    }
}
