/*
 * Shares custom date-time format patterns as constants; they differ in separators, in whether
 * seconds appear and in field order.
 */
namespace Velvenor.NetcimGui.Utils.Time
{
    public static class DateTimeFormats
    {
        public const string Full = "yyyy.MM.dd HH:mm:ss";
        public const string Full2 = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Same pattern as Full with no zone specifier, so both produce identical text.
        /// </summary>
        public const string FullWithTimeZone = "yyyy.MM.dd HH:mm:ss";
        public const string WithoutSeconds = "yyyy.MM.dd HH:mm";
        public const string WithoutSeconds2 = "yyyy/MM/dd HH:mm";
        public const string WithoutSecondsFirstHours = "HH:mm dd.MM.yyyy";
    }
}
