/*
 * Extends the Quartz ITrigger with a jump step and this library's TriggerType.
 */
using Quartz;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    /// <summary>
    /// 增加了trigger类型的透传
    /// </summary>
    public interface IJumpTrigger : ITrigger
    {
        int JumpStep { get; set; }

        TriggerType TriggerType { get; set; }
    }
}
