/*
 * Wraps the local clock and the conversions between local and UTC time, and finds the start of the
 * current week under the current culture.
 */
using System;
using System.Globalization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 应用的日期时间：当前时间、本地与 UTC 的换算、一周的第一天。
    /// </summary>
    public static class DateTimeUtils
    {
        public static DateTime CurrentDateTime()
        {
            return DateTime.Now;
        }

        public static DateTime ConvertToUtcTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        public static DateTimeOffset ConvertToUtcTime(DateTimeOffset dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        public static DateTime ConvertToLocalTime(DateTimeOffset dateTime)
        {
            return dateTime.LocalDateTime;
        }

        /// <summary>
        /// 本周第一天的零点，一周从当前区域设置的第一天算起。
        /// </summary>
        public static DateTime GetAppFirstDayOfWeek()
        {
            DateTime today = CurrentDateTime().Date;
            // If today is Wednesday (3) and the week starts Monday (1), the offset is 2. If today
            // is Sunday (0) with a Monday start, the offset is (7+0-1)%7 = 6. Adding 7 keeps the
            // dividend non-negative.
            int offset = (7 + (int)today.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek) % 7;
            return today.AddDays(-offset);
        }
    }
}
