/*
 * Keeps the stored task status in step with scheduler events, using the Quartz job name as the
 * task id. Pause and resume write Pause and Idle directly. When a trigger finalizes and it is the
 * job's last one, the job is either deleted and marked Delete or marked Complete, depending on a
 * flag in its job data. The scheduler passed in is queried synchronously inside these callbacks.
 */
using System.Linq;
using System.Threading;
using Quartz;
using Quartz.Listener;
using VALRELIO.Runtime.Schedule.Data;

namespace VALRELIO.Runtime.Schedule.Quartz.Listeners
{
    /// <summary>
    /// 保存任务状态：暂停的任务为 Pause，恢复后为 Idle；最后一个触发器结束后任务完成（Complete），
    /// 可以在完成后删除的任务则从调度器中删除，状态为 Delete。作业名就是任务标识。
    /// </summary>
    internal class QuartzSchedulerListener : SchedulerListenerSupport
    {
        private readonly IScheduler _scheduler;

        public QuartzSchedulerListener(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public override System.Threading.Tasks.Task JobPaused(JobKey jobKey, CancellationToken cancellationToken)
        {
            TaskDao.UpdateTaskStaus(jobKey.Name, TaskStatus.Pause);
            return base.JobPaused(jobKey, cancellationToken);
        }

        public override System.Threading.Tasks.Task JobResumed(JobKey jobKey, CancellationToken cancellationToken)
        {
            TaskDao.UpdateTaskStaus(jobKey.Name, TaskStatus.Idle);
            return base.JobResumed(jobKey, cancellationToken);
        }

        /// <summary>
        /// Called before the finished trigger is removed from the job store, so it is left out when
        /// the job's other triggers are counted.
        /// </summary>
        public override System.Threading.Tasks.Task TriggerFinalized(ITrigger trigger, CancellationToken cancellationToken)
        {
            JobKey jobKey = trigger.JobKey;
            // All is true when every remaining trigger is this one, and also when the job has no
            // triggers left at all, so both cases finish the task.
            if (_scheduler.GetTriggersOfJob(jobKey).GetAwaiter().GetResult().All(t => t.Key.Equals(trigger.Key)))
            {
                IJobDetail job = _scheduler.GetJobDetail(jobKey).GetAwaiter().GetResult();
                if (job != null && job.JobDataMap.GetBoolean(ScheduleManager.CanDeleteOnFinishedArgumentName))
                {
                    // The job is deleted before the status is written, so Delete is recorded only
                    // after DeleteJob has completed without throwing.
                    _scheduler.DeleteJob(jobKey).Wait();
                    TaskDao.UpdateTaskStaus(jobKey.Name, TaskStatus.Delete);
                }
                else
                {
                    TaskDao.UpdateTaskStaus(jobKey.Name, TaskStatus.Complete);
                }
            }
            return base.TriggerFinalized(trigger, cancellationToken);
        }
    }
}
