using System.Text;

namespace ZENLELIX.Tools.LoggerNet
{
    /// <summary>
    /// Enumerates the possible types of data found
    /// in the C++ TableMemoryManager class and
    /// the C# Data Table Definitions in the desk.
    /// LoggerNet\server\include\commondefin.h
    /// </summary>
    public enum ZenlelixType
    {
        /// <summary>
        /// Wire data types for table columns; the Lsf variants are the least-significant-byte-first
        /// forms.
        /// </summary>
        Unassigned = 0,
        UInt1 = 1,
        UInt2 = 2,
        UInt4 = 3,
        Int1 = 4,
        Int2 = 5,
        Int4 = 6,
        Fs2 = 7,
        Fp4 = 8,
        Ieee4 = 9,
        Bool = 10,
        Ascii = 11,
        Sec = 12,
        USec = 13,
        NSec = 14,
        Fs3 = 15,
        AsciiZ = 16,
        Bool8 = 17,
        Ieee8 = 18,
        Int2Lsf = 19,
        Int4Lsf = 20,
        UInt2Lsf = 21,
        UInt4Lsf = 22,
        NSecLsf = 23,
        Ieee4Lsf = 24,
        Ieee8Lsf = 25,
        Fs4 = 26,
        Fsf = 27,
        LgrDateLsf = 28,
        LgrDate = 29,
        Bool2 = 30,
        Bool4 = 31,
        Int8 = 32,
        Int8Lsf = 33
    }
}
