/*
 * Describes two serializable trigger kinds: a calendar trigger that fires on chosen days of the
 * month, and a simple trigger that repeats at a fixed interval. Each adds its own fields on top of
 * the base trigger data. It stores them under fixed keys after the base serialization call has
 * written the inherited fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    /// <summary>
    /// 按月触发的触发器
    /// </summary>
    [Serializable]
    public class DayOfMonthTriggerInfo : ComplexTriggerInfo
    {
        private HashSet<int> _daysOfMonth;

        /// <summary>
        /// 触发器类型
        /// </summary>
        public override TriggerType TriggerType
        {
            get { return TriggerType.DayOfMonth; }
        }

        /// <summary>
        /// 触发日期
        /// </summary>
        public HashSet<int> DaysOfMonth
        {
            get { return _daysOfMonth; }
            set
            {
                // The check runs before the assignment, so an invalid set throws ArgumentException
                // and leaves the old value in place; null is accepted.
                CheckDayOfMonth(value);
                _daysOfMonth = value;
            }
        }

        internal DayOfMonthTriggerInfo()
        {
        }

        protected DayOfMonthTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Values restored here do not pass through CheckDayOfMonth; the key must match the one
            // written in GetObjectData.
            _daysOfMonth =
                (HashSet<int>) info.GetValue("DaysOfMonth", typeof (HashSet<int>));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DaysOfMonth", _daysOfMonth);
        }

        private static void CheckDayOfMonth(ISet<int> daysOfMonth)
        {
            if (daysOfMonth == null)
                return;

            // The checks run in order, so {15, 32} fails this one; a value below 1 passes only
            // when it equals LastDayOfMonth.
            if (daysOfMonth.Any(p => p > 31))
            {
                throw new ArgumentException("daysOfMonth值应该小于等于31");
            }

            if (daysOfMonth.Any(p => p < 1 && p != LastDayOfMonth))
            {
                throw new ArgumentException("daysOfMonth值应该大于等于1");
            }
        }
    }

    /// <summary>
    /// 可以指定频率和次数的简单触发器
    /// </summary>
    [Serializable]
    public class SimpleTriggerInfo : PeriodicTriggerInfo
    {
        private TimeSpan _repeatInterval;

        /// <summary>
        /// 触发器类型
        /// </summary>
        public override TriggerType TriggerType
        {
            get { return TriggerType.Simple; }
        }

        internal SimpleTriggerInfo()
        {
            // A new simple trigger does not repeat until RepeatInterval is set.
            _repeatInterval = NoRepeatInterval;
        }

        /// <summary>
        /// 重复间隔
        /// </summary>
        public TimeSpan RepeatInterval
        {
            get { return _repeatInterval; }
            set { _repeatInterval = value; }
        }

        protected SimpleTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _repeatInterval = (TimeSpan) info.GetValue("RepeatInterval", typeof (TimeSpan));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("RepeatInterval", _repeatInterval);
        }
    }
}
