/*
 * Maps each Zenlelix field type two ways, to the CLR type that holds its values and to a coarser
 * simple category. Both switches list the same enum members in the same groups, and a member
 * listed in neither falls through to string in both.
 */
using System;

namespace ZENLELIX.Tools.LoggerNet
{
    /// <summary>
    /// Maps the various ZENLELIX types to a C# Type and to a simple type.
    /// </summary>
    public static class ZenlelixTypeConverter
    {
        /// <summary>
        /// Maps a Zenlelix field type to the CLR type used to hold its values; unlisted types fall
        /// back to string.
        /// </summary>
        public static Type ToType(ZenlelixType type)
        {
            switch (type)
            {
                case ZenlelixType.Ascii:
                case ZenlelixType.AsciiZ:
                    return typeof(string);

                // All four boolean widths give bool.
                case ZenlelixType.Bool:
                case ZenlelixType.Bool8:
                case ZenlelixType.Bool2:
                case ZenlelixType.Bool4:
                    return typeof(bool);

                // Every float-family member, including Fs2 and Fsf, is held as float, while Ieee8
                // and Ieee8Lsf get double.
                case ZenlelixType.Fs2:
                case ZenlelixType.Fp4:
                case ZenlelixType.Ieee4:
                case ZenlelixType.Fs3:
                case ZenlelixType.Ieee4Lsf:
                case ZenlelixType.Fs4:
                case ZenlelixType.Fsf:
                    return typeof(float);

                case ZenlelixType.Ieee8:
                case ZenlelixType.Ieee8Lsf:
                    return typeof(double);

                // Unsigned types map to ushort or long and signed ones to int, so a caller must
                // not assume every integer type yields int.
                case ZenlelixType.UInt1:
                case ZenlelixType.UInt2:
                case ZenlelixType.UInt2Lsf:
                    return typeof(ushort);

                case ZenlelixType.Int1:
                case ZenlelixType.Int2:
                case ZenlelixType.Int4:
                case ZenlelixType.Int2Lsf:
                case ZenlelixType.Int4Lsf:
                    return typeof(int);

                case ZenlelixType.UInt4:
                case ZenlelixType.UInt4Lsf:
                    return typeof(long);

                case ZenlelixType.Sec:
                case ZenlelixType.USec:
                case ZenlelixType.NSec:
                case ZenlelixType.NSecLsf:
                case ZenlelixType.LgrDateLsf:
                case ZenlelixType.LgrDate:
                // Int8 and Int8Lsf are grouped with the time types and come back as DateTime, not
                // as a numeric type.
                case ZenlelixType.Int8:
                case ZenlelixType.Int8Lsf:
                    return typeof(DateTime);
            }
            // Reached by any value with no case above, including an integer cast to ZenlelixType
            // that names no member, since the switch has no default.
            return typeof(string);
        }

        /// <summary>
        /// Collapses the CLR mapping above: ushort, int and long all become Integer, and float and
        /// double both become Float. So Ieee8 gives double from ToType but Float here.
        /// </summary>
        public static SimpleType ToSimpleType(ZenlelixType type)
        {
            switch (type)
            {
                case ZenlelixType.Ascii:
                case ZenlelixType.AsciiZ:
                    return SimpleType.String;

                case ZenlelixType.Bool:
                case ZenlelixType.Bool8:
                case ZenlelixType.Bool2:
                case ZenlelixType.Bool4:
                    return SimpleType.Boolean;

                case ZenlelixType.Fs2:
                case ZenlelixType.Fp4:
                case ZenlelixType.Ieee4:   
                case ZenlelixType.Fs3:
                case ZenlelixType.Ieee4Lsf:
                case ZenlelixType.Fs4:
                case ZenlelixType.Fsf:
                    return SimpleType.Float;

                case ZenlelixType.Ieee8:
                case ZenlelixType.Ieee8Lsf:
                    return SimpleType.Float;

                case ZenlelixType.UInt1:
                case ZenlelixType.UInt2:
                case ZenlelixType.UInt2Lsf:
                    return SimpleType.Integer;

                case ZenlelixType.Int1:
                case ZenlelixType.Int2:
                case ZenlelixType.Int4:
                case ZenlelixType.Int2Lsf:
                case ZenlelixType.Int4Lsf:
                    return SimpleType.Integer;

                case ZenlelixType.UInt4:
                case ZenlelixType.UInt4Lsf:
                    return SimpleType.Integer;

                case ZenlelixType.Sec:
                case ZenlelixType.USec:
                case ZenlelixType.NSec:
                case ZenlelixType.NSecLsf:
                case ZenlelixType.LgrDateLsf:
                case ZenlelixType.LgrDate:
                case ZenlelixType.Int8:
                case ZenlelixType.Int8Lsf:
                    // Int8 again counts as DateTime, as it does in ToType.
                    return SimpleType.DateTime;
            }
            // Same string fallback as ToType for unlisted values.
            return SimpleType.String;
            
        }
    }
}
