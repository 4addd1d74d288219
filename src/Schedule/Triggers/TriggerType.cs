using System;
using VALRELIO.Runtime.NamedSql.Bindings;
using VALRELIO.Runtime.Schedule.Quartz;
using Quartz;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    /// <summary>
    /// New members belong at the end, because the underlying values follow the member order.
    /// </summary>
    public enum TriggerType
    {
        AtTime, //当xxx 时间点触发
        Simple, //开始于  重复停止于 
        DayOfMonth,//每个月的第几天
        DayOfWeek,//每个周的第几天
        JumpWeek,// skip weeks
    }
}
