/*
 * An immutable time of day given as hour, minute and second; the constructor keeps the values as
 * given, so ranges such as 0 to 23 hours rest with the caller.
 */
using System;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    /// <summary>
    /// 一天中的时刻
    /// </summary>
    [Serializable]
    public class TimeOfDayInfo
    {
        /// <summary>
        /// Readonly fields are set once in the constructor, so a start time is changed by assigning
        /// a new instance.
        /// </summary>
        private readonly int _hour;
        private readonly int _minute;
        private readonly int _second;

        public TimeOfDayInfo(int hour, int minute, int second)
        {
            _hour = hour;
            _minute = minute;
            _second = second;
        }

        /// <summary>
        /// 时（0 到 23）
        /// </summary>
        public int Hour
        {
            get { return _hour; }
        }

        /// <summary>
        /// 分
        /// </summary>
        public int Minute
        {
            get { return _minute; }
        }

        /// <summary>
        /// 秒
        /// </summary>
        public int Second
        {
            get { return _second; }
        }
    }
}
