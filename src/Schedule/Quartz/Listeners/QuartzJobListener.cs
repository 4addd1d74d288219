using System;
using System.Threading;
using Quartz;
using Quartz.Listener;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.Schedule.Data;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Quartz.Listeners
{
    /// <summary>
    /// 记录任务的每次运行：运行前空闲的任务状态为 Executing；运行后写入一条执行信息（用时为毫秒，失败时备注为错误信息），
    /// 更新任务的上次、下次运行时间与执行次数，仍在运行状态的任务回到 Idle。作业名就是任务标识。
    /// </summary>
    internal class QuartzJobListener : JobListenerSupport
    {
        public override string Name
        {
            get { return typeof(QuartzJobListener).FullName; }
        }

        public override System.Threading.Tasks.Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken)
        {
            // A task paused or deleted after its trigger fired keeps that status, even while that
            // change is still in its transaction.
            TaskDao.UpdateTaskStaus(context.JobDetail.Key.Name, TaskStatus.Executing, TaskStatus.Idle);
            return base.JobToBeExecuted(context, cancellationToken);
        }

        public override System.Threading.Tasks.Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken)
        {
            string taskId = context.JobDetail.Key.Name;
            bool success = jobException == null;
            DateTime fireTime = DateTimeUtils.ConvertToLocalTime(context.FireTimeUtc);
            // A trigger with no next run reads as never running again.
            DateTime nextFireTime = context.NextFireTimeUtc.HasValue
                ? DateTimeUtils.ConvertToLocalTime(context.NextFireTimeUtc.Value)
                : TriggerInfo.IndefiniteEndingDate;
            using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
            {
                TaskDao.CreateTaskDetail(taskId, DateTimeUtils.ConvertToLocalTime(context.ScheduledFireTimeUtc ?? context.FireTimeUtc),
                    fireTime, context.JobRunTime.TotalMilliseconds,
                    success ? TaskExecuteStatus.Success : TaskExecuteStatus.Failture,
                    success ? null : jobException.GetBaseException().Message);
                TaskDao.UpdateTaskExecuteResult(taskId, nextFireTime, fireTime, success);
                // A task paused or deleted while it ran keeps that status.
                TaskDao.UpdateTaskStaus(taskId, TaskStatus.Idle, TaskStatus.Executing);

                tx.Complete();
            }
            return base.JobWasExecuted(context, jobException, cancellationToken);
        }
    }
}
