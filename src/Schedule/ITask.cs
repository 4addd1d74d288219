/*
 * Contract each schedulable task implements, receiving its arguments as a Hashtable.
 */
namespace VALRELIO.Runtime.Schedule
{
    /// <summary>
    /// 任务的执行接口
    /// </summary>
    public interface ITask
    {
        void Execute(System.Collections.Hashtable args);
    }
}
