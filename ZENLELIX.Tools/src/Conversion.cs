/*
 * Converts between nanoseconds, ticks, milliseconds, seconds, minutes and hours, between DateTime
 * values and counts since midnight 1 January 1990, and between feet, inches, meters and
 * millimeters. All members are static and keep no state apart from the shared SECOND value. The
 * DateTime helpers work in 100-nanosecond ticks: nanosecond counts are tick values times 100, and
 * the subsecond part is the ticks modulo one second. Feet and millimeters convert to each other by
 * way of meters.
 */
using System;
using System.Linq;
namespace ZENLELIX.Tools
{
    public static class Conversion
    {
        /// <summary>
        /// One DateTime tick is 100 ns, so TicksTons multiplies by this and nsToTicks divides by
        /// it.
        /// </summary>
        public const int NANOSECOND_PER_TICK = 100;

        public const int NANOSECOND_PER_MSEC = 1000000;
        public const int NANOSECOND_PER_SEC = 1000000000;

        public static long msTons(long ms)
        {
            return ms * NANOSECOND_PER_MSEC;
        }

        public static long secToNs(long seconds)
        {
            return seconds * NANOSECOND_PER_SEC;
        }

        public static long minToNs(long minutes)
        {
            return minutes * NANOSECOND_PER_SEC * 60;
        }

        /// <summary>
        /// An hour is 3,600,000,000,000 ns, which is far beyond int range; because the argument is
        /// a long, the whole product is computed in 64-bit arithmetic.
        /// </summary>
        public static long hourToNs(long hours)
        {
            return hours * NANOSECOND_PER_SEC * 60 * 60;
        }

        /// <summary>
        /// The argument is an int, so at most about 2.1 seconds fits; for example 1,500,000 ns
        /// gives 1.5f.
        /// </summary>
        public static float nsToms(int nanoseconds)
        {
            return nanoseconds / (float) NANOSECOND_PER_MSEC;
        }

        public static float nsToSec(int nanoseconds)
        {
            return nanoseconds / (float)NANOSECOND_PER_SEC;
        }

        public static long nsToTicks(long nanoSeconds)
        {
            // Integer division drops any remainder below one tick, so 250 ns gives 2 ticks.
            return nanoSeconds / NANOSECOND_PER_TICK;
        }

        
        /// <summary>
        /// Both instants become nanoseconds through their raw ticks before subtracting, so the
        /// DateTimeKind of value is ignored; 00:00:01 on the epoch day gives 10,000,000 ticks,
        /// which is 1,000,000,000 ns.
        /// </summary>
        public static long DateTimeToNanoSecondsSinceJan1990(DateTime value)
        {
            var d = new DateTime(1990, 1, 1);
            var offSet = TicksTons(d.Ticks);
            return (TicksTons(value.Ticks) - offSet);
        }

        public static UInt32 DateTimeToSecondsSinceJan1990(DateTime value)
        {
            UInt32 secondsBetween = 0;
            DateTime epoch = new DateTime(1990, 1, 1);
            long ticksBetween = (value.Ticks - epoch.Ticks);

            // The tick difference is divided as a double, and the cast to UInt32 drops the
            // fraction, so 90.5 seconds gives 90.
            secondsBetween = (UInt32)(ticksBetween / (double)TimeSpan.TicksPerSecond);

            return secondsBetween;
        }

        /// <summary>
        /// Units of 60,000,000,000 nanoseconds (1 minute)
        /// </summary>
        public static UInt32 DateTimeToMinutesSinceJan1990(DateTime value)
        {
            UInt32 minutesBetween = 0;
            var epoch = new DateTime(1990, 1, 1);
            Int64 ticksBetween = (value.Ticks - epoch.Ticks);
            minutesBetween = (UInt32)(ticksBetween / (double)TimeSpan.TicksPerMinute);
            return minutesBetween;
        }

        /// <summary>
        /// Units of 3,600,000,000,000 nanoseconds (1 hour)
        /// </summary>
        public static UInt32 DateTimeToHoursSinceJan1990(DateTime value)
        {
            UInt32 hoursBetween = 0;
            var epoch = new DateTime(1990, 1, 1);
            Int64 ticksBetween = (value.Ticks - epoch.Ticks);
            hoursBetween = (UInt32)(ticksBetween / (double)TimeSpan.TicksPerHour);
            return hoursBetween;
        }
        
        /// <summary>
        /// Gets a DateTime value from a DateTime with its subsecond part removed, 
        /// and a nanosecond count.  Not accurate beyond 7 decimals.
        /// </summary>
        public static DateTime DateTimeWithNanoSeconds(DateTime dt, int nanoSeconds)
        {
            // For example, 12:00:00.7 with 123,456,789 ns first becomes 12:00:00, then adds
            // 1,234,567 ticks to give 12:00:00.1234567; the final 89 ns are truncated.
            return DateTimeWithoutSubsecond(dt).AddTicks(nsToTicks(nanoSeconds));
        }

        public static DateTime DateTimeWithoutSubsecond(DateTime dt)
        {
            var subsecond = TimeSpan.FromTicks(SubsecondTicksFromDateTime(dt));
            return dt.Subtract(subsecond);
        }

        public static long SubsecondTicksFromDateTime(DateTime dt)
        {
            // The remainder after dividing by 10,000,000 ticks per second is the fraction of a
            // second, for example 2,500,000 ticks for 12:00:00.25.
            return dt.Ticks % TimeSpan.TicksPerSecond;
        }

        public static DateTime SecsSinceJan1990ToDateTime(UInt32 SecondsSinceJan1990)
        {
            var begin = new DateTime(1990, 1, 1);
            return begin.AddSeconds(SecondsSinceJan1990);
        }

        public static DateTime NanoSecsSinceJan1990ToDateTime(long nanoSeconds)
        {
            // The division is done in double, so the fractional seconds are passed on to
            // AddSeconds.
            var seconds = nanoSeconds / (double)NANOSECOND_PER_SEC;
            var begin = new DateTime(1990, 1, 1);
            return begin.AddSeconds(seconds);
        }

        public static long TicksTons(long ticks)
        {
            return ticks * NANOSECOND_PER_TICK;
        }

        public static long SubsecondNsFromDateTime(DateTime dt)
        {
            return TicksTons(SubsecondTicksFromDateTime(dt));
        }

        public static int msToSeconds(int ms)
        {
            // The float quotient is cast to int, which truncates toward zero, so 1999 ms gives 1.
            return (int)(ms / 1000f);
        }

        public static double FeetToInches(double value)
        {
            return value * 12.0;
        }

        public static double InchesToFeet(double value)
        {
            return value / 12.0;
        }

        public static double FeetToMeters(double value)
        {
            // One meter is 3.2808399 feet, so 10 ft gives about 3.048 m.
            return value / 3.2808399;
        }

        public static double MetersToFeet(double value)
        {
            return value * 3.2808399;
        }
        
        public static double FeetToMM(double value)
        {
            // 1 ft becomes about 0.3048 m and then about 304.8 mm.
            return MetersToMM(FeetToMeters(value));
        }

        public static double mmToFeet(double value)
        {
            return MetersToFeet(mmToMeters(value));
        }

        public static double mmToMeters(double value)
        {
            return value / 1000.0;
        }

        public static double MetersToMM(double value)
        {
            return value * 1000.0;
        }

        /// <summary>
        /// A static field rather than a constant, holding one second as a TimeSpan.
        /// </summary>
        public static TimeSpan SECOND = TimeSpan.FromSeconds(1);
    }
}
