/*
 * Describes weekly calendar triggers: a day-of-week trigger with optional weeks of the month, and
 * a jump-week trigger that adds a step count on top of it. Each class serializes only its own
 * fields after calling the base. A jump-week trigger therefore carries months, years, start and
 * end data, days of week, weeks of month and the step in one stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    /// <summary>
    /// 按周触发的触发器：在给定的星期几触发，给出周次时只在每月的这些周（-1 为最后一周）触发。
    /// </summary>
    [Serializable]
    public class DayOfWeekTriggerInfo : ComplexTriggerInfo
    {
        /// <summary>
        /// These are sets, so a repeated day collapses into one; the setters store the given set
        /// itself, so later changes to that set change the trigger.
        /// </summary>
        private HashSet<DayOfWeek> _daysOfWeek;
        private HashSet<int> _weeksOfMonth;

        /// <summary>
        /// 触发器类型
        /// </summary>
        public override TriggerType TriggerType
        {
            get { return TriggerType.DayOfWeek; }
        }

        /// <summary>
        /// 触发的星期几
        /// </summary>
        public HashSet<DayOfWeek> DaysOfWeek
        {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }

        /// <summary>
        /// 每月的第几周
        /// </summary>
        public HashSet<int> WeeksOfMonth
        {
            get { return _weeksOfMonth; }
            set { _weeksOfMonth = value; }
        }

        internal DayOfWeekTriggerInfo()
        {
        }

        protected DayOfWeekTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _daysOfWeek = (HashSet<DayOfWeek>) info.GetValue("DaysOfWeek", typeof (HashSet<DayOfWeek>));
            // Keys here must match those written in GetObjectData; renaming one makes GetValue
            // fail for triggers stored earlier.
            _weeksOfMonth = (HashSet<int>) info.GetValue("WeeksOfMonth", typeof (HashSet<int>));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DaysOfWeek", _daysOfWeek);
            info.AddValue("WeeksOfMonth", _weeksOfMonth);
        }
    }

    /// <summary>
    /// 跳周触发器：在给定的星期几触发，但只在从开始日期所在的周算起的每第 JumpSetp 周触发。
    /// </summary>
    [Serializable]
    public class JumpWeekTriggerInfo : DayOfWeekTriggerInfo
    {
        private int _jumpSetp;

        /// <summary>
        /// 触发器类型
        /// </summary>
        public override TriggerType TriggerType
        {
            get { return TriggerType.JumpWeek; }
        }

        /// <summary>
        /// 跳周周期数：2 为隔一周触发一次。
        /// </summary>
        public int JumpSetp
        {
            get { return _jumpSetp; }
            // The step is stored as given; no range is enforced here.
            set { _jumpSetp = value; }
        }

        internal JumpWeekTriggerInfo()
        {
        }

        protected JumpWeekTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This is read after the base constructor has restored the day-of-week and
            // week-of-month fields.
            _jumpSetp = info.GetInt32("JumpSetp");
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("JumpSetp", _jumpSetp);
        }
    }
}
