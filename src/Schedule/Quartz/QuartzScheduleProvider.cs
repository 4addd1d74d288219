/*
 * Runs a Quartz scheduler backed by a clustered database job store and turns task descriptions
 * into stored jobs with triggers. Start reads the task configuration, builds the scheduler
 * properties and database metadata, creates the scheduler, adds the listeners and starts it. Stop
 * shuts it down and clears the shared _scheduler field, and Restart does both. The job methods all
 * use that field, so they need Start to have run. Jobs are keyed by task id, which lets delete,
 * pause, resume and update find what CreateAndScheduleJob stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Schedule.Data;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.AdoJobStore.Common;
using Quartz.Spi;
using Quartz.Util;
using VALRELIO.Runtime.DataService;
using System.Collections.Specialized;
using VALRELIO.Runtime.Schedule.Quartz.Listeners;
using VALRELIO.Runtime.GSql.Client.ADO;

namespace VALRELIO.Runtime.Schedule.Quartz {

    /// <summary>
    /// 
    /// </summary>
    internal class QuartzScheduleProvider : IScheduleProvider {

        /// <summary>
        /// 
        /// </summary>
        private IScheduler _scheduler = null;

        /// <summary>
        /// 
        /// </summary>
        private String SCHEDULESECTION = "taskConfig";

        /// <summary>
        /// 
        /// </summary>
        internal QuartzScheduleProvider() {

        }

        /// <summary>
        /// <para>获取计划任务配置节。</para>
        /// </summary>
        /// <returns></returns>
        /// <exception cref="VALRELIOConfigurationException">全局配置对象为null。</exception>
        private TaskConfigSection GetTaskConfig() {
            //获取全局配置并检查该配置节是否存在
            VALRELIOConfiguration valrelioConfig = VALRELIOConfigurationManager.VALRELIOConfiguration;
            // Missing global configuration is an error, while a missing task section only logs a
            // warning and falls back to 5 threads.
            if (valrelioConfig == null) {
                logger.WriteTraceLog(LogLevel.Error, "传入配置对象参数为null");
                throw new VALRELIOConfigurationException("000025$CONFIG_IS_NULL");
            }
            if (!valrelioConfig.IsExistSection(SCHEDULESECTION)) {
                logger.WriteSystemLog(LogLevel.Warn, m => m("配置文件中未找到系统配置组:{0}。使用默认的配置。", SCHEDULESECTION));
                return new TaskConfigSection() { ThreadCount = 5 };
            }

            //从全局配置中获取配置节
            return valrelioConfig.GetSection<TaskConfigSection>();
        }

        /// <summary>
        /// Starts the scheduler.
        /// </summary>
        public void Start() {
            var taskConfig = this.GetTaskConfig();

            long trackingId = logger.BeginWriteTraceLog(LogLevel.Debug, "开始启动Quartz");
            try {
                // The parameters must be built before the factory, because building them also
                // registers the database metadata that the job store looks up by provider name.
                NameValueCollection scheduleParams = CreateScheduleParameters(taskConfig.ThreadCount);
                ISchedulerFactory schedulerFactory = new StdSchedulerFactory(scheduleParams);
                // GetResult blocks until the call finishes and rethrows its own exception rather
                // than an AggregateException.
                var scheduler = schedulerFactory.GetScheduler().GetAwaiter().GetResult();

                // Both listeners are attached before the scheduler starts, so no job runs without
                // them.
                scheduler.ListenerManager.AddSchedulerListener(new QuartzSchedulerListener(scheduler));
                scheduler.ListenerManager.AddJobListener(new QuartzJobListener());

                scheduler.Start().Wait();

                //初始化全局变量
                _scheduler = scheduler;
            }
            finally {
                // The end of the trace block is written even when startup throws, so the trace
                // block opened above is always closed.
                logger.EndWriteTraceLog(trackingId, LogLevel.Debug, "Quartz启动完成");
            }
        }

        /// <summary>
        /// Restarts the scheduler.
        /// </summary>
        public void Restart() {
            // Stop runs first, so the old scheduler is shut down and the field cleared before
            // Start reads the configuration again and assigns a new one.
            Stop();
            Start();
        }

        /// <summary>
        /// Stops the scheduler.
        /// </summary>
        public void Stop() {
            // When nothing is running this does nothing; when a scheduler is running, Shutdown is
            // awaited before the field is cleared.
            if (_scheduler != null) {
                _scheduler.Shutdown().Wait();

                _scheduler = null;
            }
        }

        #region Job operations

        /// <summary>
        /// Creates a job.
        /// </summary>
        /// <param name="task">The task info.</param>
        /// <returns>DateTime.</returns>
        /// <exception cref="VALRELIOBizException">创建任务不能够触发时</exception>
        public DateTime CreateAndScheduleJob(TaskInfo task) {
            //创建任务信息。
            IJobDetail jobDetail = CreateJobDetail(task);
            // Trigger names derive from the job name, so task "t1" gives the prefix "t1_Trigger".
            string triggerNamePrefix = GetTriggerNamePrefix(jobDetail);
            //根据任务创建触发器
            TriggerBuilder[] triggerBuilders = TriggerBuilderFactory.CreateTriggerBuilders(triggerNamePrefix, task.TriggerInfo);
            //添加任务信息。
            _scheduler.AddJob(jobDetail, true).Wait();

            // The far-future date is the starting point for a minimum. Each scheduled trigger's
            // first fire time replaces it if earlier, so first fires at 08:00 and 09:00 leave
            // 08:00. With no triggers at all, this date is what gets returned.
            DateTimeOffset scheduleTime = DateTimeOffset.Parse("9999-12-31");
            // Now is read once, so every trigger is compared with the same instant.
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;
            List<Exception> exceptions = null;
            Array.ForEach(triggerBuilders, triggerBuilder => {
                try {
                    triggerBuilder.ForJob(jobDetail);
                    ITrigger trigger = triggerBuilder.Build();

                    // A trigger whose start lies in the past has its start moved to its next fire
                    // time after now. A daily 08:00 trigger that started yesterday, checked at
                    // 10:00, starts tomorrow at 08:00.
                    if (trigger.StartTimeUtc < utcNow) {
                        DateTimeOffset? nextFireTime = trigger.GetFireTimeAfter(utcNow);
                        if (!nextFireTime.HasValue) {
                            // A past trigger with no later fire time never fires, and is counted
                            // as a failure below.
                            throw new SchedulerException("The trigger will never fire.");
                        }
                        ((IOperableTrigger)trigger).StartTimeUtc = nextFireTime.Value;
                    }
                    
                    // GetResult is used here instead of Wait so that a SchedulerException arrives
                    // unwrapped and the catch below can match it.
                    var firstRunTime = _scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
                    if (scheduleTime > firstRunTime) {
                        scheduleTime = firstRunTime;
                    }
                }
                catch (SchedulerException ex) {
                    //从未触发的触发器需要忽略该异常，忽略条件为异常消息为" will never fire."
                    if (ex.Message.IndexOf("will never fire.", StringComparison.OrdinalIgnoreCase) < 0) {
                        // Only never-fire errors are collected, matched by message text; any other
                        // SchedulerException is rethrown, leaves Array.ForEach and skips the
                        // remaining triggers.
                        throw;
                    }
                    if (exceptions == null) {
                        exceptions = new List<Exception>();
                    }
                    exceptions.Add(ex);
                }
            });

            //如果全部的触发器都是从未执行的。
            if (exceptions != null && exceptions.Count == triggerBuilders.Length) {
                // The task fails only when every trigger would never fire; if at least one was
                // scheduled, the never-fire triggers are dropped without error.
                throw new VALRELIOBizException(null, "QRTZ", "000001", task.TaskName);
            }
            // The earliest first fire time, kept in UTC terms, is returned as local time.
            return DateTimeUtils.ConvertToLocalTime(scheduleTime);
        }

        /// <summary>
        /// 根据计划任务标识停止并移除计划任务。
        /// </summary>
        /// <param name="taskId"></param>
        public void DeleteJob(String taskId) {
            // JobKey.Create with only a name uses Quartz's default group, which matches the
            // identity given in CreateJobDetail; Quartz removes the job's triggers along with the
            // job.
            _scheduler.DeleteJob(JobKey.Create(taskId)).Wait();
        }

        /// <summary>
        /// 暂停计划任务。
        /// </summary>
        /// <param name="taskId"></param>
        public void PauseJob(String taskId) {
            _scheduler.PauseJob(JobKey.Create(taskId)).Wait();
        }

        /// <summary>
        /// 恢复计划任务的执行。
        /// </summary>
        /// <param name="taskId"></param>
        public void ResumeJob(String taskId) {
            _scheduler.ResumeJob(JobKey.Create(taskId)).Wait();
        }

        /// <summary>
        /// 更新一个计划任务。
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public DateTime UpdateJob(TaskInfo task) {
            // Deleting first removes the old job together with its triggers, so the recreated job
            // starts with only the triggers built from the new definition.
            _scheduler.DeleteJob(JobKey.Create(task.TaskId)).Wait();
            return CreateAndScheduleJob(task);
        }

        /// <summary>
        /// 获取触发器名前缀。
        /// </summary>
        /// <param name="jobDetail">任务实例。</param>
        /// <returns></returns>
        private static string GetTriggerNamePrefix(IJobDetail jobDetail) {
            return string.Format("{0}_Trigger", jobDetail.Key.Name);
        }

        #endregion

        #region Helper operations

        /// <summary>
        /// 获取日志操作类。
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<QuartzScheduleProvider>();

        /// <summary>
        /// 创建调度任务参数。
        /// </summary>
        /// <param name="threadCount"></param>
        /// <returns></returns>
        private static NameValueCollection CreateScheduleParameters(int threadCount) {
            // Only the provider named "default" is used. Its database type selects the lock query
            // and the binary type name, and a type not listed in the switch throws before any
            // properties are set.
            IGTPDbProvider provider = VALRELIODbProviderFactory.GetDbProvider("default");

            NameValueCollection props = new NameValueCollection();


            DbMetadata metaData = GetDbMetadata(provider);
            switch (provider.DatabaseType) {
                case "Microsoft SQL Server":
                    // With the "QRTZ_" table prefix set below, {0}LOCKS becomes QRTZ_LOCKS, and
                    // the hints lock only the matching row.
                    props["quartz.jobStore.selectWithLockSQL"] = "SELECT * FROM {0}LOCKS WITH (UPDLOCK,ROWLOCK) WHERE SCHED_NAME = :schedulerName AND LOCK_NAME = :lockName";
                    metaData.DbBinaryTypeName = "VarBinary";
                    break;
                case "Oracle":
                    metaData.DbBinaryTypeName = "VarBinary";
                    break;
                default:
                    throw new NotSupportedException("目前不支持该数据库类型: " + provider.DatabaseType);
            }

            props["quartz.scheduler.instanceName"] = "DefautlScheduler";
            // Clustered mode needs a distinct id for each node; "AUTO" has Quartz generate one.
            props["quartz.scheduler.instanceId"] = "AUTO";
            props["quartz.threadPool.type"] = "Quartz.Simpl.SimpleThreadPool, Quartz";

            // A count of zero or less leaves the thread count to Quartz's default.
            if (threadCount > 0) {
                props["quartz.threadPool.threadCount"] = threadCount.ToString();
            }

            props["quartz.threadPool.threadPriority"] = "Normal";

            //misfire响应时间为1分钟
            props["quartz.jobStore.misfireThreshold"] = "60000";

            props["quartz.jobStore.type"] = "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz";
            props["quartz.jobStore.useProperties"] = "false";
            props["quartz.serializer.type"] = "binary";
            props["quartz.jobStore.dataSource"] = "default";
            props["quartz.jobStore.tablePrefix"] = "QRTZ_";
            props["quartz.jobStore.clustered"] = "true";

            // The driver delegate is given as a qualified type name so Quartz can create it from
            // the string.
            props["quartz.jobStore.driverDelegateType"] = RuntimeResolver.CreateQualifiedName(typeof(GSqlAdoDelegate));

            props["quartz.dataSource.default.connectionString"] = ConnectionHelper.GetGSqlConnectionString(provider.DataSourceName);
            // This provider name must match the name the metadata is registered under two lines
            // below.
            props["quartz.dataSource.default.provider"] = "GSql";
            // The metadata is initialized and registered under that same name, which is how the
            // job store finds the connection, command and parameter types.
            metaData.Init();
            DbProvider.RegisterDbMetadata("GSql", metaData);

            return props;
        }

        /// <summary>
        /// 获取数据库元数据。
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        private static DbMetadata GetDbMetadata(IGTPDbProvider provider) {
            DbMetadata metaData = new DbMetadata();
            metaData.ProductName = "Braletor G-SQL, provider V6.0.0.0+ in framework .NET V2.0+";
            metaData.AssemblyName = typeof(GSqlConnection).Assembly.FullName;
            metaData.ConnectionType = typeof(GSqlConnection);
            metaData.CommandType = typeof(GSqlCommand);
            metaData.ParameterType = typeof(GSqlParameter);
            metaData.ParameterDbType = typeof(GSqlDbType);
            metaData.ParameterDbTypePropertyName = "GSqlDbType";
            // Parameters are bound by name with a ":" prefix, matching the ":schedulerName" and
            // ":lockName" placeholders in the lock query.
            metaData.ParameterNamePrefix = ":";
            metaData.UseParameterNamePrefixInParameterCollection = true;
            metaData.BindByName = true;
            metaData.ParameterIsNullableProperty = typeof(GSqlParameter).GetProperty("IsNullable");

            return metaData;
        }

        /// <summary>
        /// 根据输入的计划任务信息创建任务详情。
        /// </summary>
        /// <param name="task">计划任务信息。</param>
        /// <returns></returns>
        private static IJobDetail CreateJobDetail(TaskInfo task) {
            Type jobType = null;
            // Parallel tasks get the stateless job type. Other tasks get QuartzStatefulJob, whose
            // attributes forbid concurrent runs and persist the job data map after each run.
            if (task.IsParallel) {
                jobType = typeof(QuartzStatelessJob);
            }
            else {
                jobType = typeof(QuartzStatefulJob);
            }

            //定义任务本身
            IJobDetail job = JobBuilder.Create()
                .WithIdentity(task.TaskId)
                .OfType(jobType)
                .StoreDurably(true)
                .RequestRecovery(task.EnabledRecovery)
                .Build();

            // Task arguments go in first, keyed by their ToString, so the system entries put after
            // them overwrite any argument with the same key.
            JobDataMap jobDataMap = job.JobDataMap;
            if (task.Args != null) {
                foreach (DictionaryEntry entry in task.Args) {
                    jobDataMap.Put(entry.Key.ToString(), entry.Value);
                }
            }
            //重新构建系统参数。
            jobDataMap.Put(ScheduleManager.TaskIdArgumentName, task.TaskId);
            jobDataMap.Put(ScheduleManager.TaskTemplateNameArgumentName, task.TaskTemplateName);
            jobDataMap.Put(ScheduleManager.CanDeleteOnFinishedArgumentName, task.CanDeleteOnFinished);

            // For a locked template, the template is read now and stored in the job data; a
            // missing template stops job creation with an exception.
            if (task.LockedTaskTemplate) {
                var taskTemplate = TaskDao.GetTaskTemplate(task.TaskTemplateName);
                if (taskTemplate == null) {
                    throw new VALRELIORuntimeException("000010", task.TaskTemplateName);
                }
                jobDataMap.Put(ScheduleManager.TaskTemplateArgumentName, taskTemplate);
            }

            return job;
        }
        #endregion

    }
}
