using System;
using System.IO;
using System.Text;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Memory stream that writes and reads the values of a server message at its current position.
    /// <para>Wire format: multi-byte numbers are written most significant byte first. UInt31, UInt4
    /// and Int4 are the same 4 bytes, UInt2 and Int2 2 bytes, Int8 8 bytes; Ieee4 and Ieee8 are the
    /// IEEE 754 bytes in the same order. A Bool is 1 byte (0 is false), an Ascii char 1 byte. An
    /// AsciiString is its bytes followed by a 0 byte; a UnicodeString is its UTF-16 code units
    /// followed by a 0 unit. A ZenlelixTime is an Int8 of nanoseconds since 1990-01-01.</para>
    /// </summary>
    public class ZenlelixStream : MemoryStream
    {
        static readonly DateTime Epoch = new DateTime(1990, 1, 1);

        public ZenlelixStream()
        {
        }

        /// <summary>
        /// Copies the buffer into an expandable stream positioned at its start.
        /// </summary>
        public ZenlelixStream(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
            Position = 0;
        }

        #region Append
        public void AppendUInt31(uint value)
        {
            appendBigEndian(value, 4);
        }

        public void AppendUInt4(uint value)
        {
            appendBigEndian(value, 4);
        }

        public void AppendInt4(int value)
        {
            appendBigEndian((uint)value, 4);
        }

        public void AppendInt8(long value)
        {
            appendBigEndian((ulong)value, 8);
        }

        public void AppendUInt2(ushort value)
        {
            appendBigEndian(value, 2);
        }

        public void AppendBool(bool value)
        {
            WriteByte(value ? (byte)1 : (byte)0);
        }

        public void AppendByte(byte value)
        {
            WriteByte(value);
        }

        public void AppendAscii(char value)
        {
            WriteByte((byte)value);
        }

        public void AppendAsciiString(string value)
        {
            foreach (char c in value ?? "")
            {
                WriteByte((byte)c);
            }
            WriteByte(0);
        }

        public void AppendUnicodeString(string value)
        {
            foreach (char c in value ?? "")
            {
                appendBigEndian(c, 2);
            }
            appendBigEndian(0, 2);
        }

        public void AppendIeee4(float value)
        {
            appendBigEndian((uint)BitConverter.ToInt32(BitConverter.GetBytes(value), 0), 4);
        }

        public void AppendByteArray(byte[] value, int count)
        {
            Write(value, 0, count);
        }
        #endregion

        #region Read
        public uint ReadUInt31()
        {
            return (uint)readBigEndian(4);
        }

        public uint ReadUInt4()
        {
            return (uint)readBigEndian(4);
        }

        public int ReadInt4()
        {
            return (int)readBigEndian(4);
        }

        public long ReadInt8()
        {
            return (long)readBigEndian(8);
        }

        public ushort ReadUInt2()
        {
            return (ushort)readBigEndian(2);
        }

        public short ReadInt2()
        {
            return (short)readBigEndian(2);
        }

        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public new byte ReadByte()
        {
            int value = base.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException("Read past the end of the message.");
            }
            return (byte)value;
        }

        public char ReadAscii()
        {
            return (char)ReadByte();
        }

        public string ReadAsciiString()
        {
            var sb = new StringBuilder();
            for (byte b = ReadByte(); b != 0; b = ReadByte())
            {
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        public string ReadUnicodeString()
        {
            var sb = new StringBuilder();
            for (char c = (char)readBigEndian(2); c != 0; c = (char)readBigEndian(2))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public float ReadIeee4()
        {
            return BitConverter.ToSingle(BitConverter.GetBytes((int)readBigEndian(4)), 0);
        }

        public double ReadIeee8()
        {
            return BitConverter.Int64BitsToDouble((long)readBigEndian(8));
        }

        public byte[] ReadByteArray(int count)
        {
            byte[] value = new byte[count];
            if (Read(value, 0, count) < count)
            {
                throw new EndOfStreamException("Read past the end of the message.");
            }
            return value;
        }

        public DateTime ReadZenlelixTime()
        {
            return Epoch.AddTicks(Conversion.nsToTicks(ReadInt8()));
        }
        #endregion

        private void appendBigEndian(ulong value, int size)
        {
            for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
            {
                WriteByte((byte)(value >> shift));
            }
        }

        private ulong readBigEndian(int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | ReadByte();
            }
            return value;
        }
    }
}
