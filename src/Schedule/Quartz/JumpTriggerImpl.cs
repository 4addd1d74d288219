using System;
using System.Globalization;
using Quartz;
using Quartz.Impl.Triggers;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    /// <summary>
    /// 跳周触发器：按 CronTrigger 的 cron 表达式触发，但只在每第 JumpStep 周触发，周次从 StartTime 所在的周
    /// 算起（第 0 周触发），一周从当前区域设置的第一天开始。ADO 作业存储把它整个序列化保存。
    /// </summary>
    [Serializable]
    public class JumpTriggerImpl : AbstractTrigger, IJumpTrigger
    {
        private DateTimeOffset? _nextFireTimeUtc;
        private DateTimeOffset? _previousFireTimeUtc;

        /// <summary>
        /// Supplies the cron expression and its time zone; its own start, end and fire times are not
        /// used.
        /// </summary>
        public CronTriggerImpl CronTrigger { get; set; }

        public int JumpStep { get; set; }

        public TriggerType TriggerType { get; set; }

        /// <summary>
        /// 周次从这个时间所在的周算起。
        /// </summary>
        public DateTimeOffset StartTime { get; set; }

        /// <summary>
        /// Not computed, as for cron triggers.
        /// </summary>
        public override DateTimeOffset? FinalFireTimeUtc
        {
            get { return null; }
        }

        public override bool HasMillisecondPrecision
        {
            get { return false; }
        }

        /// <summary>
        /// The next cron time after afterTime (or now) that falls in a jump week, within the start
        /// and end times; null when there is none.
        /// </summary>
        public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
        {
            CronExpression cron = new CronExpression(CronTrigger.CronExpressionString) { TimeZone = CronTrigger.TimeZone };
            DateTimeOffset? time = afterTime ?? DateTimeOffset.UtcNow;
            if (time < StartTimeUtc)
            {
                time = StartTimeUtc.AddSeconds(-1);
            }
            do
            {
                time = cron.GetTimeAfter(time.Value);
            }
            while (time.HasValue && !(time > EndTimeUtc) && !IsJumpWeek(time.Value));
            return time > EndTimeUtc ? null : time;
        }

        private bool IsJumpWeek(DateTimeOffset time)
        {
            return (FirstDayOfWeek(time) - FirstDayOfWeek(StartTime)).Days / 7 % JumpStep == 0;
        }

        private static DateTime FirstDayOfWeek(DateTimeOffset time)
        {
            DateTime date = time.LocalDateTime.Date;
            return date.AddDays(-((7 + (int)date.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek) % 7));
        }

        /// <summary>
        /// Skips the times that the calendar excludes.
        /// </summary>
        private DateTimeOffset? Included(DateTimeOffset? time, ICalendar cal)
        {
            while (time.HasValue && cal != null && !cal.IsTimeIncluded(time.Value))
            {
                time = GetFireTimeAfter(time);
            }
            return time;
        }

        public override DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            _nextFireTimeUtc = Included(GetFireTimeAfter(StartTimeUtc.AddSeconds(-1)), cal);
            return _nextFireTimeUtc;
        }

        public override void Triggered(ICalendar cal)
        {
            _previousFireTimeUtc = _nextFireTimeUtc;
            _nextFireTimeUtc = Included(GetFireTimeAfter(_nextFireTimeUtc), cal);
        }

        /// <summary>
        /// DoNothing waits for the next fire time; otherwise, as for cron triggers, it fires once now.
        /// </summary>
        public override void UpdateAfterMisfire(ICalendar cal)
        {
            _nextFireTimeUtc = MisfireInstruction == global::Quartz.MisfireInstruction.CronTrigger.DoNothing
                ? Included(GetFireTimeAfter(DateTimeOffset.UtcNow), cal)
                : DateTimeOffset.UtcNow;
        }

        public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
        {
            _nextFireTimeUtc = Included(GetFireTimeAfter(_previousFireTimeUtc), cal);
        }

        protected override bool ValidateMisfireInstruction(int misfireInstruction)
        {
            return misfireInstruction >= global::Quartz.MisfireInstruction.IgnoreMisfirePolicy
                && misfireInstruction <= global::Quartz.MisfireInstruction.CronTrigger.DoNothing;
        }

        public override IScheduleBuilder GetScheduleBuilder()
        {
            return JumpScheduleBuilder.JumpSchedule(CronTrigger.CronExpressionString, JumpStep, TriggerType, StartTime);
        }

        public override bool GetMayFireAgain()
        {
            return _nextFireTimeUtc.HasValue;
        }

        public override DateTimeOffset? GetNextFireTimeUtc()
        {
            return _nextFireTimeUtc;
        }

        public override void SetNextFireTimeUtc(DateTimeOffset? nextFireTime)
        {
            _nextFireTimeUtc = nextFireTime;
        }

        public override DateTimeOffset? GetPreviousFireTimeUtc()
        {
            return _previousFireTimeUtc;
        }

        public override void SetPreviousFireTimeUtc(DateTimeOffset? previousFireTime)
        {
            _previousFireTimeUtc = previousFireTime;
        }
    }
}
