namespace VALRELIO.Runtime.Schedule.Quartz
{
    /// <summary>
    /// 无状态的作业类：同一任务可以并行运行，作业数据在运行后不保存。
    /// </summary>
    public class QuartzStatelessJob : BaseQuartzJob
    {
    }
}
