using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using VALRELIO.Runtime.Schedule.Data;

namespace VALRELIO.Runtime.Schedule.Quartz
{
    /// <summary>
    /// 运行定时任务的作业：按任务模板创建任务并以任务参数执行。锁定的模板随作业保存在作业数据中，
    /// 否则按模板名称创建（见 TaskFactory）。
    /// </summary>
    public abstract class BaseQuartzJob : IJob
    {
        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            JobDataMap data = context.JobDetail.JobDataMap;
            ScheduleTaskTemplate template = (ScheduleTaskTemplate)data.Get(ScheduleManager.TaskTemplateArgumentName);
            ITask task = template != null
                ? TaskFactory.CreateTask(template)
                : TaskFactory.CreateTask(data.GetString(ScheduleManager.TaskTemplateNameArgumentName));

            // The task gets its own arguments; the system entries ("$__...") stay with the job.
            Hashtable args = new Hashtable();
            foreach (KeyValuePair<string, object> entry in data)
            {
                if (!entry.Key.StartsWith("$__"))
                {
                    args[entry.Key] = entry.Value;
                }
            }
            task.Execute(args);
            // What the task leaves in its arguments goes back to the job; a stateful job keeps it.
            foreach (string key in data.Keys.Where(k => !k.StartsWith("$__") && !args.ContainsKey(k)).ToList())
            {
                data.Remove(key);
            }
            foreach (DictionaryEntry entry in args)
            {
                data.Put(entry.Key.ToString(), entry.Value);
            }
            return System.Threading.Tasks.Task.FromResult(0);
        }
    }
}
