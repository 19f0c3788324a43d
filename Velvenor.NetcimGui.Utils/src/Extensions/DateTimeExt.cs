/*
 * Formats dates and shifts dates or times of day between UTC and a user offset in minutes, local
 * time being UTC plus the offset.
 */
using System;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Extensions
{
    public static class DateTimeExt
    {
        public static string ToStringIfNotDefault(this DateTime time, string format)
        {
            // default(DateTime) is DateTime.MinValue, so an unset date prints as an empty string.
            return time != default(DateTime) ? time.ToString(format) : String.Empty;
        }

        public static DateTime ConvertFromUtc(this DateTime time, int timeZomeOffset)
        {
            return time.AddMinutes(timeZomeOffset);
        }

        public static DateTime ConvertToUtc(this DateTime time, int timeZomeOffset)
        {
            return time.AddMinutes(-1 * timeZomeOffset);
        }

        public static TimeSpan ConvertFromUtc(this TimeSpan time, int timeZomeOffset)
        {
            var date = new DateTime(time.Ticks);
            // Moving from year 1 to the current year keeps an early time from dropping below
            // DateTime.MinValue; for example 00:10 with offset 60 converts to UTC as 23:10.
            date = date.AddYears(DateTime.Now.Year);
            date = date.ConvertFromUtc(timeZomeOffset);
            return date.TimeOfDay;
        }

        public static TimeSpan ConvertToUtc(this TimeSpan time, int timeZomeOffset)
        {
            var date = new DateTime(time.Ticks);
            date = date.AddYears(DateTime.Now.Year);
            date = date.ConvertToUtc(timeZomeOffset);
            return date.TimeOfDay;
        }
    }
}
