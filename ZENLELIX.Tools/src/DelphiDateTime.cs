using System;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// A Delphi TDateTime is a double: whole days since 1899-12-30, the fraction is the time of day.
    /// </summary>
    public static class DelphiDateTime
    {
        static readonly DateTime Epoch = new DateTime(1899, 12, 30);

        public static double DateTime_To_DelphiDateTime(DateTime value)
        {
            return (value - Epoch).TotalDays;
        }

        public static DateTime DelphiDateTime_To_DateTime(double value)
        {
            return Epoch.AddDays(value);
        }
    }
}
