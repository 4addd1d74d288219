/*
 * Turns a TriggerInfo into one or more Quartz TriggerBuilders. The switch on TriggerType picks a
 * creator. AtTime gets a one-shot simple trigger and Simple gets a repeating simple trigger.
 * DayOfMonth and DayOfWeek get one cron trigger per generated cron expression, and JumpWeek gets
 * one jump-schedule trigger per expression. After that, an AtTime whose time has already passed is
 * rejected. Every other type gets a start made from StartTime's date plus StartTimeOfDay and,
 * unless EndTime is the indefinite marker, an end at 23:59:59 on EndTime's date, both converted to
 * UTC.
 */
using System;
using System.Linq;
using Quartz;
using VALRELIO.Runtime.Schedule.Triggers;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Schedule.Quartz.Cron;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    internal class TriggerBuilderFactory
    {
        public static TriggerBuilder[] CreateTriggerBuilders(string triggerNamePrefix,VALRELIO.Runtime.Schedule.Triggers.TriggerInfo triggerInfo)
        {
            TriggerBuilder[] builders = null;

            switch (triggerInfo.TriggerType)
            {
                case TriggerType.AtTime:
                    builders = new[] { CreateAtTimeTriggerBuilder((AtTimeTriggerInfo)triggerInfo) };
                    break;
                case TriggerType.Simple:
                    builders = new TriggerBuilder[] { CreateSimpleTriggerBuilder((SimpleTriggerInfo)triggerInfo) };
                    break;
                case TriggerType.DayOfMonth:
                case TriggerType.DayOfWeek:
                    // Both day-based kinds share the cron path. One ComplexTriggerInfo can expand
                    // into several cron expressions, which is why the result is an array.
                    builders = CreateCronTriggerBuilders((ComplexTriggerInfo)triggerInfo);
                    break;
                case TriggerType.JumpWeek:
                    builders = CreateJumpTriggerBuilder((JumpWeekTriggerInfo)triggerInfo);
                    break;
            }

            //CRON 类型指定开始结束时间
            if (triggerInfo.TriggerType == TriggerType.AtTime)
            {
                var dateTime = ((AtTimeTriggerInfo)triggerInfo).DateTime;
                // This compares against local DateTime.Now after the builder has been made. For
                // example, an AtTime of 08:00 today is rejected when the call happens at 09:00.
                if (dateTime < DateTime.Now)
                {
                    throw new VALRELIORuntimeException("000013", dateTime);
                }
            }
            else
            {
                // Any type other than AtTime is cast to PeriodicTriggerInfo here, so the info
                // object must be periodic.
                var periodicTrigger = (PeriodicTriggerInfo)triggerInfo;
                DateTime startTime = periodicTrigger.StartTime;
                TimeOfDayInfo timeOfDay = periodicTrigger.StartTimeOfDay;

                TimeSpan timeOfDayTimeSpan = new TimeSpan(timeOfDay.Hour, timeOfDay.Minute, timeOfDay.Second);
                // Only the date part of StartTime is kept. For example, StartTime 2.5 days in at
                // 14:20 with StartTimeOfDay 09:30 gives a start of 09:30 on that same date.
                DateTime startDt = startTime.Date.Add(timeOfDayTimeSpan);

                DateTimeOffset? endDt = null;
                if(periodicTrigger.EndTime != TriggerInfo.IndefiniteEndingDate)
                {
                    // The whole last day is included. For example, an EndTime of 06:00 on the 10th
                    // becomes 23:59:59 on the 10th.
                    endDt = periodicTrigger.EndTime.Date.Add(new TimeSpan(23, 59, 59));
                }                

                for (int i = 0; i < builders.Length; ++i)
                {
                    var builder = builders[i];
                    {
                        // Every builder made from one TriggerInfo gets the same start and optional
                        // end window.
                        builder.StartAt(DateTimeUtils.ConvertToUtcTime(startDt));

                        if (endDt.HasValue)
                        { builder.EndAt(DateTimeUtils.ConvertToUtcTime(endDt.Value)); }
                    }
                }                
            }

            return builders;
        }

        private static TriggerBuilder[] CreateJumpTriggerBuilder(JumpWeekTriggerInfo triggerInfo)
        {
            CronExpressionBuilder cronExpressionBuilder = new CronExpressionBuilder(triggerInfo);
            CronExpression[] cronExpressions = cronExpressionBuilder.ToCronExpressions();
            // Each cron expression gets its own trigger, named with a 32-hex-digit GUID. The jump
            // schedule receives the raw StartTime, not the day-aligned start computed in
            // CreateTriggerBuilders.
            return cronExpressions.Select(expr =>
                                                     TriggerBuilder.Create().WithIdentity(
                                                             Guid.NewGuid().ToString("N"))
                                                            .WithJumpSchedule(expr.CronExpressionString, triggerInfo.JumpSetp, triggerInfo.TriggerType, triggerInfo.StartTime)).ToArray();
        }


        private static TriggerBuilder CreateAtTimeTriggerBuilder(AtTimeTriggerInfo triggerInfo)
        {
            DateTimeOffset startAt = DateTimeUtils.ConvertToUtcTime(triggerInfo.DateTime);
            // With the FireNow misfire policy, a one-shot trigger whose instant was missed still
            // fires as soon as the scheduler can run it.
            return TriggerBuilder.Create().WithIdentity(
                            Guid.NewGuid().ToString("N"))
                                 .WithSimpleSchedule(b => b.WithMisfireHandlingInstructionFireNow()).StartAt(startAt);
        }

        private static TriggerBuilder[] CreateCronTriggerBuilders(ComplexTriggerInfo triggerInfo)
        {
            CronExpressionBuilder cronExpressionBuilder = new CronExpressionBuilder(triggerInfo);
            CronExpression[] cronExpressions = cronExpressionBuilder.ToCronExpressions();
            // With the DoNothing misfire policy, missed cron firings are skipped and the trigger
            // waits for its next scheduled time.
            return cronExpressions.Select(expr =>
                                                     TriggerBuilder.Create().WithIdentity(
                                                             Guid.NewGuid().ToString("N"))
                                                            .WithCronSchedule(expr.CronExpressionString,
                                                                b =>
                                                                    b.WithMisfireHandlingInstructionDoNothing())).ToArray();
        }

        private static TriggerBuilder CreateSimpleTriggerBuilder(SimpleTriggerInfo triggerInfo)
        {
           // No WithIdentity is set here, so Quartz generates the trigger key when the builder is
           // built.
           return TriggerBuilder.Create().WithSimpleSchedule(b =>
                                                                {
                                                                    // The builder starts as repeat-forever and then
                                                                    // overrides the count and interval only when the
                                                                    // info supplies real values. For example,
                                                                    // RepeatCount 5 with a 10-minute interval fires six
                                                                    // times: the first firing plus 5 repeats, 10 minutes
                                                                    // apart.
                                                                    b.WithRepeatCount(TriggerInfo.RepeatIndefinitely).
                                                                    WithMisfireHandlingInstructionNextWithExistingCount();
                                                                    if (triggerInfo.RepeatCount != TriggerInfo.RepeatIndefinitely)
                                                                    { b.WithRepeatCount(triggerInfo.RepeatCount); }
                                                                    if (triggerInfo.RepeatInterval != TriggerInfo.NoRepeatInterval)
                                                                    { b.WithInterval(triggerInfo.RepeatInterval); }
                                                                });
        }
    }

    static class Extensions
    {
        public static global::Quartz.TimeOfDay Cast(this TimeOfDayInfo info)
        {
            // Copies hour, minute and second field by field into Quartz's TimeOfDay.
            return new global::Quartz.TimeOfDay(info.Hour, info.Minute, info.Second);
        }
    }
}
