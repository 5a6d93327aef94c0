/*
 * Formats a double by rounding it first to precision significant digits and then to decimal_places
 * places, so 3.14159 with 3 and 1 gives 3.1.
 */
using System;

namespace ZENLELIX.Tools.LoggerNet
{
    public class ZENLELIXTypes
    {
        public static String Zenlelix_floatToString(double value, uint precision, int quote_NAN, int decimal_places, int pad_decimals)
        {
            value = double.Parse(value.ToString("G" + precision));
            return Math.Round(value, decimal_places).ToString();
        }
    }
}
