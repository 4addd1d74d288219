/*
 * Public entry point for scheduled tasks. Template calls go straight to TaskDao, except the Type
 * overload, which fills TaskFactory's in-memory table. Task changes pair a call on the pluggable
 * IScheduleProvider with the matching TaskDao write. The provider is set through the internal
 * Provider property, and every task-changing method silently does nothing while it is null. Each
 * change runs inside a Required transaction scope, and the provider is called first so that the
 * next fire time it returns can be stored with the task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.Schedule.Data;
using TriggerInfo=VALRELIO.Runtime.Schedule.Triggers.TriggerInfo;
namespace VALRELIO.Runtime.Schedule
{
    /// <summary>
    /// 定时任务管理器
    /// </summary>
    public static class ScheduleManager
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        internal const string TaskIdArgumentName = "$__TaskID";
        /// <summary>
        /// 任务模板
        /// </summary>
        internal const string TaskTemplateNameArgumentName = "$__TaskTemplateName";
        /// <summary>
        /// 是否可以在任务完成后删除
        /// </summary>
        internal const string CanDeleteOnFinishedArgumentName = "$__CanDeleteOnFinished";

        internal const string TaskTemplateArgumentName = "$__TaskTemplate";

        /// <summary>
        /// A plain static field with no locking; each call reads it, so replacing it affects calls
        /// that start afterwards.
        /// </summary>
        private static IScheduleProvider _provider;

        static ScheduleManager()
        {
        }

        internal static IScheduleProvider Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        /// <summary>
        /// 注册一个定时任务示例
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="taskType">任务类型</param>
        internal static void RegisterTaskTemplate(string taskTemplateName,Type taskType)
        {
            // Registers in memory only: TaskFactory's table maps the name to the type for this
            // process and writes nothing to the database, unlike the overload below.
            TaskFactory.RegisterTaskType(taskTemplateName,taskType);
        }

        /// <summary>
        /// 注册一个定时任务示例
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="fullTypeName">全限定类名</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="assemblyId"> </param>
        /// <param name="typeAlias">类型别名</param>
        /// <param name="paramInfoList">参数列表</param>
        /// <param name="isSystem">是否系统任务</param>
        /// <param name="isEnabled">是否有效</param>
        public static void RegisterTaskTemplate(string taskTemplateName, string fullTypeName, string assemblyName, string assemblyId, string typeAlias, List<ParamInfo> paramInfoList, bool isSystem, bool isEnabled)
        {
            // Persists the template row; fails with the DAO's duplicate-name error when the name
            // is already registered.
            TaskDao.RegisterTaskTemplate(taskTemplateName, fullTypeName, assemblyName, assemblyId, typeAlias, paramInfoList, isSystem, isEnabled);
        }

        /// <summary>
        /// 修改一个定时任务示例
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="isEnabled">是否有效</param>
        public static void UpdateTaskTemplate(string taskTemplateName,bool isEnabled)
        {
            TaskDao.UpdateTaskTemplate(taskTemplateName, isEnabled);
        }

        /// <summary>
        /// 修改一个定时任务示例
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="fullTypeName">全限定类名</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="assemblyId"> </param>
        /// <param name="typeAlias">类型别名</param>
        /// <param name="paramInfoList">参数列表</param>
        public static void UpdateTaskTemplate(string taskTemplateName, string fullTypeName, string assemblyName, string assemblyId, string typeAlias, IList<ParamInfo> paramInfoList)
        {
            TaskDao.UpdateTaskTemplate(taskTemplateName, fullTypeName, assemblyName, assemblyId, typeAlias, paramInfoList);
        }

        /// <summary>
        /// 根据任务模板名称，获取任务模板内容
        /// </summary>
        /// <param name="taskTemplateName"></param>
        /// <returns></returns>
        public static ScheduleTaskTemplate GetTaskTemplate(string taskTemplateName)
        {
            return TaskDao.GetTaskTemplate(taskTemplateName);
        }

        /// <summary>
        /// 获取任务的模板列表
        /// </summary>
        /// <returns></returns>
        public static IList<ScheduleTaskTemplate> GetTaskTemplateList(bool includeAll)
        {
            return TaskDao.GetTaskTemplateList(includeAll);
        }

        /// <summary>
        /// 新建定时任务
        /// </summary>
        /// <param name="task">要新建的任务</param>
        public static void CreateTask(TaskInfo task)
        {
            // With no provider this returns without creating anything and without reporting it.
            if (_provider != null)
            {
                using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
                {
                    // The provider schedules the job and returns its next fire time, which goes
                    // into the new task row; Complete is reached only when both calls return.
                    DateTime nextFireTime = _provider.CreateAndScheduleJob(task);
                    TaskDao.CreateTask(task, nextFireTime);

                    tx.Complete();
                }
            }
        }

        /// <summary>
        /// 根据任务标识返回任务信息
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <returns>任务</returns>
        public static TaskInfo GetTaskInfo(string taskId)
        {
            return TaskDao.GetTaskInfo(taskId);
        }

        /// <summary>
        /// 暂停一个已经存在的定时任务
        /// </summary>
        /// <param name="taskId">任务ID</param>
        public static void PauseTask(string taskId)
        {
            if (_provider != null)
            {
                using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
                {
                    // Only the provider is called; this method writes no task row.
                    _provider.PauseJob(taskId);

                    tx.Complete();
                }
            }
        }

        /// <summary>
        /// 继续运行某个定时任务
        /// </summary>
        /// <param name="taskId">任务ID</param>
        public static void ContinueTask(string taskId)
        {
            if (_provider != null)
            {
                using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
                {
                    // Mirror of PauseTask: the provider resumes the job, and no task row is
                    // written here.
                    _provider.ResumeJob(taskId);

                    tx.Complete();
                }
            }
        }

        /// <summary>
        /// 删除一个已经存在的定时任务
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="directDeleted">直接删除</param>
        public static void DeleteTask(string taskId, bool directDeleted)
        {
            if (_provider != null)
            {
                using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
                {
                    // The job is removed from the provider before the stored record is touched.
                    _provider.DeleteJob(taskId);
                    // Direct deletion removes the task and its execution records in TaskDao's own
                    // Required scope, which joins this one. Otherwise the row and its execution
                    // records stay, and the task's status becomes Delete.
                    if (directDeleted)
                    {
                        TaskDao.DirectDeleteTask(taskId);
                    }
                    else
                    {
                        TaskDao.UpdateTaskStaus(taskId, TaskStatus.Delete);
                    }

                    tx.Complete();
                }
            }
        }

        /// <summary>
        /// 修改一个已经存在的定时任务
        /// </summary>
        /// <param name="task">要修改的任务内容</param>
        public static void UpdateTask(TaskInfo task)
        {
            if (_provider != null)
            {
                using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
                {
                    // The provider reschedules the job and returns the next fire time; TaskDao
                    // then stores the task with status Idle and that time.
                    DateTime nextFireTime = _provider.UpdateJob(task);
                    TaskDao.UpdateTask(task, nextFireTime);

                    tx.Complete();
                }
            }
        }

        /// <summary>
        /// 获取任务信息分页显示列表
        /// </summary>
        /// <param name="paramList">列表查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns>可分页的任务列表</returns>
        public static PagedList<TaskInfo> GetTaskInfoList(IDictionary paramList, int pageIndex, int pageSize)
        {
            // Paging and TaskName pattern handling happen in TaskDao; the query methods do not
            // need a provider.
            return TaskDao.GetTaskInfoList(paramList, pageIndex, pageSize);
        }

        /// <summary>
        /// 获取定时任务执行信息分页列表
        /// </summary>
        /// <param name="taskId">任务Id</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns>可分页的任务执行详情列表</returns>
        public static PagedList<TaskDetailInfo> GetTaskDetailList(string taskId, int pageIndex, int pageSize)
        {
            // pageIndex is zero-based, as TaskDao's offset shows: index 0 reads from row 1.
            return TaskDao.GetTaskDetailList(taskId, pageIndex, pageSize);
        }
    }
}
