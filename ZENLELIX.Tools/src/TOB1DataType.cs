namespace ZENLELIX.Tools
{
    /// <summary>
    /// Data type codes for TOB1 binary fields; the numeric values identify each type and must stay
    /// fixed.
    /// </summary>
    public enum TOB1DataType
    {
        IEEE4L = 0, // IEEE standard 4-byte floating point; quick option - least significant byte, MSB (S I I I I I I I)
        IEEE4 = 1, // IEEE standard 4-byte floating point; most significant byte, MSB (S I I I I I I I)
        IEEE8 = 2, // IEEE standard 8-byte floating point; most significate byte, MSB (S I I I I I I I)
        FP2 = 3, // 2-byte floating point: integer is returned as is; last bit is the sign bit
        ULONG = 4, // 4-byte ULONG; most significant byte, MSB
        LONG = 5, // 4-byte 2's complement LONG; most significant byte, MSB
        SecNano = 6, // 8-byte seconds and nanoseconds
        /// <summary>
        /// Each boolean takes one bit of the four bytes.
        /// </summary>
        BOOL = 7, // 4 byte value, 1 bit per boolean
        /// <summary>
        /// Variable length: from zero to n bytes.
        /// </summary>
        ASCII = 8, // 0 to n-bytes 8-bit values
        USHORT = 9, // 2 byte ushort
        BOOL8 = 10,
        SHORT = 11
    };
}
