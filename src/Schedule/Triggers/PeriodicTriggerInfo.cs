/*
 * Holds the timing data shared by periodic triggers: a start date, a time of day, an end date and
 * a repeat count, with calendar triggers adding month and year sets. Each level writes its own
 * fields in GetObjectData after calling the base. It reads them back under the same keys in its
 * serialization constructor, so every key pair must stay in step. The setters store values as
 * given, without checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    /// <summary>
    /// 周期触发器：从开始日期的开始时刻起，到结束日期（含当天）为止。
    /// </summary>
    [Serializable]
    public abstract class PeriodicTriggerInfo : TriggerInfo
    {
        private DateTime _startTime;
        private TimeOfDayInfo _startTimeOfDay;
        private DateTime _endTime;
        private int _repeatCount;

        /// <summary>
        /// New periodic triggers start today at midnight, never end and repeat indefinitely.
        /// </summary>
        protected PeriodicTriggerInfo()
        {
            // CurrentDateTime carries the time of day as well; only its date part is meant to be
            // used, with the time taken from _startTimeOfDay.
            _startTime = DateTimeUtils.CurrentDateTime();
            _startTimeOfDay = new TimeOfDayInfo(0, 0, 0);
            _endTime = IndefiniteEndingDate;
            _repeatCount = RepeatIndefinitely;
        }

        /// <summary>
        /// 开始日期；只用其日期部分，时刻由 StartTimeOfDay 给出。
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// 开始时刻
        /// </summary>
        public TimeOfDayInfo StartTimeOfDay
        {
            get { return _startTimeOfDay; }
            set { _startTimeOfDay = value; }
        }

        /// <summary>
        /// 结束日期；IndefiniteEndingDate 表示不结束。
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// 重复次数；RepeatIndefinitely 表示不限次数。
        /// </summary>
        public int RepeatCount
        {
            get { return _repeatCount; }
            set { _repeatCount = value; }
        }

        /// <summary>
        /// Fields are restored under the same keys GetObjectData writes; TimeOfDayInfo is marked
        /// Serializable, so it travels as a whole object.
        /// </summary>
        protected PeriodicTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _startTime = info.GetDateTime("StartTime");
            _startTimeOfDay = (TimeOfDayInfo) info.GetValue("StartTimeOfDay", typeof (TimeOfDayInfo));
            _endTime = info.GetDateTime("EndTime");
            _repeatCount = info.GetInt32("RepeatCount");
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base fields are added first; entries are looked up by key, so only the names, not
            // the order, must match the constructor.
            base.GetObjectData(info, context);
            info.AddValue("StartTime", _startTime);
            info.AddValue("StartTimeOfDay", _startTimeOfDay);
            info.AddValue("EndTime", _endTime);
            info.AddValue("RepeatCount", _repeatCount);
        }
    }

    /// <summary>
    /// 按日历触发的触发器（CronExpressionBuilder 为其生成 cron 表达式）：月份与年份为空时每月、每年都触发。
    /// </summary>
    [Serializable]
    public abstract class ComplexTriggerInfo : PeriodicTriggerInfo
    {
        /// <summary>
        /// Null sets stay null rather than being replaced by empty ones, both through the setters
        /// and after deserialization.
        /// </summary>
        private HashSet<int> _monthsOfYear;
        private HashSet<int> _years;

        protected ComplexTriggerInfo()
        {
        }

        /// <summary>
        /// 触发月份（1 到 12）
        /// </summary>
        public HashSet<int> MonthsOfYear
        {
            get { return _monthsOfYear; }
            set { _monthsOfYear = value; }
        }

        /// <summary>
        /// 触发年份
        /// </summary>
        public HashSet<int> Years
        {
            get { return _years; }
            set { _years = value; }
        }

        protected ComplexTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _monthsOfYear = (HashSet<int>) info.GetValue("MonthsOfYear", typeof (HashSet<int>));
            _years = (HashSet<int>) info.GetValue("Years", typeof (HashSet<int>));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MonthsOfYear", _monthsOfYear);
            info.AddValue("Years", _years);
        }
    }
}
