/*
 * A Quartz schedule builder that produces a JumpTriggerImpl. It wraps a CronScheduleBuilder for
 * the given cron expression. When Quartz calls Build, it builds the cron trigger and passes it,
 * together with the jump step, trigger type and start time, to a new JumpTriggerImpl. Callers get
 * instances only through the static JumpSchedule factory, because the constructor is protected.
 */
using System;
using Quartz;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    public class JumpScheduleBuilder:ScheduleBuilder<IJumpTrigger>
    {
        public override IMutableTrigger Build()
        {
            // The cast relies on CronScheduleBuilder.Build returning a CronTriggerImpl. Each call
            // to Build creates a new cron trigger from the same wrapped builder.
            return new JumpTriggerImpl { CronTrigger = (CronTriggerImpl)_cronBuilder.Build(),
                                         JumpStep = _interval,
                                         TriggerType = _triggerType,
                                         StartTime = _startTime };

        }
        protected JumpScheduleBuilder(string cronExpression,int interval,TriggerType triggerTypet,DateTimeOffset startTime)
        {
            // The cron string is parsed here, so an invalid expression fails when the builder is
            // created rather than later in Build.
            _cronBuilder = CronScheduleBuilder.CronSchedule(cronExpression);
            _startTime = startTime;
            _interval = interval;
            _triggerType = triggerTypet;
        }
        /// <summary>
        /// 跳周
        /// </summary>
        /// <param name="cronExpression">cron表达式</param>
        /// <param name="interval">跳周周期数</param>
        /// <param name="startTime">开始时间</param>
        /// <returns></returns>
        public static JumpScheduleBuilder JumpSchedule(string cronExpression, int interval, TriggerType triggerTypet, DateTimeOffset startTime)
        {
            return new JumpScheduleBuilder(cronExpression,interval,triggerTypet,startTime);

        }
        private CronScheduleBuilder _cronBuilder;
        private int _interval;
        private TriggerType _triggerType;
        private DateTimeOffset _startTime;
    }
}
