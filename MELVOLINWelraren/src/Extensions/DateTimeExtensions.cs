/*
 * Gregorian date helpers. Week numbers count Sunday-started weeks, with week 1 holding January 1.
 * Week of month is derived from them, and IsBetween tests an inclusive range.
 */
using System;
using System.Globalization;

namespace MELVOLIN.Welraren.Extensions
{
    public static class DateTimeExtensions
    {
        static GregorianCalendar _gc = new GregorianCalendar();
        public static int GetWeekOfMonth(this DateTime time)
        {
            DateTime first = new DateTime(time.Year, time.Month, 1);
            // Example: if the 1st is in year-week 9 and the date is in week 11, the result is 11 -
            // 9 + 1 = 3.
            return time.GetWeekOfYear() - first.GetWeekOfYear() + 1;
        }

        public static int GetWeekOfYear(this DateTime time)
        {
            return _gc.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
        }

        public static bool IsBetween(this DateTime time, DateTime min, DateTime max)
        {
            return (min <= time && max >= time);
        }
    }
}
