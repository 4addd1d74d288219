/*
 * TriggerBuilder extensions that attach a JumpScheduleBuilder as the trigger's schedule, so
 * callers can chain a jump schedule the same way they chain Quartz's built-in schedules.
 */
using System;
using Quartz;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    public static class JumpScheduleBuilderExtensions
    {
        public static TriggerBuilder WithJumpSchedule(this TriggerBuilder triggerBuilder,string cronExpression,int interval, TriggerType TriggerType,DateTimeOffset startTime)
        {
            return triggerBuilder.WithSchedule(JumpScheduleBuilder.JumpSchedule(cronExpression, interval, TriggerType, startTime));
           
        }

        public static TriggerBuilder WithJumpSchedule(this TriggerBuilder triggerBuilder, string cronExpression, int interval, TriggerType TriggerTypet, DateTimeOffset startTime, Action<JumpScheduleBuilder> action)
        {
             

           JumpScheduleBuilder jumpScheduleBuilder=JumpScheduleBuilder.JumpSchedule(cronExpression, interval, TriggerTypet, startTime);

            // The caller's action can adjust the builder before it is handed to WithSchedule. A
            // null action throws here.
            action.Invoke(jumpScheduleBuilder);


            return triggerBuilder.WithSchedule(jumpScheduleBuilder);

            
           
        }
    }
}
