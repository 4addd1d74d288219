/*
 * Data access for scheduled tasks, their execution records, templates and task assemblies. Every
 * statement goes through one IScheduleDataService obtained once from the named-SQL configuration.
 * Most methods pass their arguments straight through. The ones with logic stamp timestamps and the
 * Idle status on create and update, fetch a host name and a sequence number for execution records,
 * and build paging parameters. They also delete details before their task inside one transaction
 * and reject duplicate template names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.NamedSql;

namespace VALRELIO.Runtime.Schedule.Data
{
    internal static class TaskDao
    {
        /// <summary>
        /// 任务信息表名
        /// </summary>
        private const string TaskTableName = "T_VALRELIO_RUNTIME_TASK_INFO";

        /// <summary>
        /// 任务执行信息的表
        /// </summary>
        private const string TaskDetailTableName = "T_VALRELIO_RUNTIME_TASK_DETAIL_INFO";

        #region 多数据库支持

        /// <summary>
        /// Created by the class's static initializer from the "default" statement set; if this
        /// throws, the type fails to initialize and every later call to TaskDao fails as well.
        /// </summary>
        private static IScheduleDataService _service = NamedSqlUtils.GetStrongTypedSqlStatement<IScheduleDataService>("default");

        /// <summary>
        /// 获取当前系统时间
        /// </summary>
        /// <returns>当前系统时间</returns>
        private static DateTime GetCurrentDateTime()
        {
            return DateTimeUtils.CurrentDateTime();
        }
        #endregion


        /// <summary>
        /// 新建一个定时任务的任务信息与触发器信息
        /// </summary>
        /// <param name="taskInfo">要新建的任务信息</param>
        /// <param name="nextFireTime">下次运行时间</param>
        public static void CreateTask(TaskInfo taskInfo, DateTime nextFireTime)
        {
            // One timestamp is read and passed twice, so a new row's creation and modification
            // times are identical.
            DateTime currentTime = GetCurrentDateTime();

            // Status is always passed as Idle, whatever the TaskInfo's own TaskStatus holds; that
            // property has no setter anyway.
            _service.CreateTask(taskInfo.TaskId, taskInfo.TaskName, taskInfo.Description, taskInfo.CanDeleteOnFinished,
                taskInfo.IsManual, taskInfo.TaskTemplateName, taskInfo.EnabledRecovery, taskInfo.Args,
                taskInfo.IsParallel, taskInfo.UserId, taskInfo.UserName, TaskStatus.Idle,
                taskInfo.TriggerInfo, currentTime, currentTime, nextFireTime);
        }

        /// <summary>
        /// 根据任务标识返回任务信息
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <returns>任务</returns>
        public static TaskInfo GetTaskInfo(string taskId)
        {
            return _service.GetTaskInfo(taskId);
        }

        /// <summary>
        /// 获取本机名
        /// </summary>
        /// <returns>本机名</returns>
        private static string GetLocalHostName()
        {
            return Dns.GetHostName();
        }
        
        /// <summary>
        /// 修改一个定时任务
        /// </summary>
        /// <param name="taskInfo">要修改的任务信息</param>
        /// <param name="nextFireTime">任务下次执行时间</param>
        public static void UpdateTask(TaskInfo taskInfo, DateTime nextFireTime)
        {
            // Passes Idle as the status along with a fresh modification time; no creation time is
            // passed, so the stored one is not supplied by this call.
            DateTime currentTime = GetCurrentDateTime();

            _service.UpdateTask(taskInfo.TaskId, taskInfo.TaskName, taskInfo.Description, taskInfo.CanDeleteOnFinished,
                taskInfo.IsManual, taskInfo.TaskTemplateName, taskInfo.EnabledRecovery, taskInfo.Args,
                taskInfo.IsParallel, taskInfo.UserId, taskInfo.UserName, TaskStatus.Idle,
                taskInfo.TriggerInfo, currentTime, nextFireTime);
        }

        /// <summary>
        /// 新建一个定时任务执行信息
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="scheduledFireTime">计划运行时间</param>
        /// <param name="fireTime">实际运行时间</param>
        /// <param name="duration">运行所花费时间</param>
        /// <param name="status">任务执行状态</param>
        /// <param name="remark">任务错误信息</param>
        public static void CreateTaskDetail(string taskId, DateTime scheduledFireTime, DateTime fireTime, double duration, TaskExecuteStatus status, string remark)
        {
            //获取服务器主机名
            string serverName = GetLocalHostName();

            //获取执行信息表主键值
            long id = GSqlDataAccess.GetNextSequence(TaskDetailTableName);

            // Each record stores the name of the host that ran it, from Dns.GetHostName, and a key
            // taken from the sequence named after the detail table.
            _service.CreateTaskDetail(id, taskId, scheduledFireTime, fireTime, duration, status, remark, serverName);
        }

        /// <summary>
        /// 更新任务状态
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="status">任务状态</param>
        public static void UpdateTaskStaus(string taskId, TaskStatus status)
        {
            // Unconditional status write; the overload below adds a guard on the current status.
            _service.UpdateTaskStatus(taskId, status);
        }

        /// <summary>
        /// 仅当任务当前状态为 fromStatus 时更新任务状态
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="status">任务状态</param>
        /// <param name="fromStatus">任务当前应有的状态</param>
        public static void UpdateTaskStaus(string taskId, TaskStatus status, TaskStatus fromStatus)
        {
            // Passes the expected current status along with the new one, so the statement can
            // change the row only while it still holds fromStatus.
            _service.UpdateTaskStatusFrom(taskId, status, fromStatus);
        }

        /// <summary>
        /// 根据模板名称获取定时器模板信息
        /// </summary>
        /// <param name="taskTemplateName">定时器模板名称</param>
        /// <returns>定时器模板信息</returns>
        public static ScheduleTaskTemplate GetTaskTemplate(string taskTemplateName)
        {
            return _service.GetTaskTemplate(taskTemplateName);
        }

        /// <summary>
        /// 任务执行后更新某些信息
        /// </summary>
        /// <param name="taskId">任务Id</param>
        /// <param name="nextFireTime">下次执行时间</param>
        /// <param name="previousFireTime">上次执行时间</param>
        /// <param name="success">任务是否执行成功</param>
        public static void UpdateTaskExecuteResult(string taskId, DateTime nextFireTime, DateTime previousFireTime, bool success)
        {
            _service.UpdateTaskExecuteResult(taskId, nextFireTime, previousFireTime, success);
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
            // Copies the caller's conditions into a new Hashtable, so the paging keys and the
            // rewritten TaskName never reach the caller's dictionary; a null dictionary becomes an
            // empty one.
            IDictionary param = paramList == null ? new Hashtable() : new Hashtable(paramList);

            // Hashtable.Add throws ArgumentException if the conditions already contain __Limit__
            // or __Offset__. The offset is one-based: pageIndex 0 with pageSize 20 gives 1, and
            // pageIndex 2 with pageSize 10 gives 21.
            param.Add("__Limit__", pageSize);
            param.Add("__Offset__", pageIndex * pageSize + 1);

            // A TaskName value that is not a string makes this cast throw InvalidCastException; a
            // missing key reads as null and leaves the filter out.
            string taskName = (string)param["TaskName"];
            if (taskName != null)
            {
                // Rewritten into a LIKE pattern for partial matching; the count query below gets
                // the same pattern, so the list and the total use one filter.
                param["TaskName"] = Filter.PrepareLikePattern(taskName, MatchMode.Like);
            }

            IList<TaskInfo> list = _service.GetTaskInfoList(param);
            // The count uses the same parameter table as the list query, so both see the same
            // filters.
            int count = _service.GetTaskInfoListCount(param);

            return new PagedList<TaskInfo>(list, count, pageSize, pageIndex);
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
            // Same paging scheme as GetTaskInfoList, with the task id as the only filter.
            IDictionary param = new Hashtable();
            param.Add("TaskId", taskId);

            param.Add("__Limit__", pageSize);
            param.Add("__Offset__", pageIndex * pageSize + 1);

            IList<TaskDetailInfo> list = _service.GetTaskDetailList(param);
            int count = _service.GetTaskDetailListCount(param);
            return new PagedList<TaskDetailInfo>(list, count, pageSize, pageIndex);
        }

        /// <summary>
        /// 直接删除任务信息
        /// </summary>
        /// <param name="taskId">任务Id</param>
        public static void DirectDeleteTask(string taskId)
        {
            // Required joins a surrounding transaction when one exists. Details are removed before
            // the task row they refer to, and an exception in either delete skips Complete.
            using (DefaultTransactionScope tx = new DefaultTransactionScope(PropagationOption.Required))
            {
                _service.DirectDeleteTaskDetail(taskId);
                _service.DirectDeleteTask(taskId);

                tx.Complete();
            }
        }

        /// <summary>
        /// 注册任务模板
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
            // Rejects an existing template name with error 00008 before inserting.
            if (_service.GetTaskTemplate(taskTemplateName) != null)
            {
                throw new VALRELIORuntimeException("00008", taskTemplateName);
            }
           
            _service.RegisterTaskTemplate(taskTemplateName, fullTypeName, assemblyName, assemblyId, typeAlias, paramInfoList, isSystem, isEnabled);
        }

        /// <summary>
        /// 修改定时器模板
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="isEnabled">是否有效</param>
        public static void UpdateTaskTemplate(string taskTemplateName, bool isEnabled)
        {
            // Changes only the enabled flag; the overload further down rewrites the type,
            // assembly, alias and parameters but does not pass the flag.
            _service.UpdateTaskTemplate(taskTemplateName, isEnabled);
        }

        /// <summary>
        /// 获取任务的模板列表
        /// </summary>
        /// <param name="includeAll">包含所有任务（无效任务和非系统任务的无效任务除外）</param>
        /// <returns></returns>
        public static IList<ScheduleTaskTemplate> GetTaskTemplateList( bool includeAll)
        {
            return _service.GetTaskTemplateList(includeAll);
        }

        /// <summary>
        /// 添加任务程序集
        /// </summary>
        /// <param name="assemblyId">程序集ID</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="rawAssembly">程序集二进制内容</param>
        /// <param name="md5">程序集MD5码</param>
        public static void AddAssembly(string assemblyId, string assemblyName, byte[] rawAssembly, string md5)
        {
            // Stores the raw assembly bytes with their MD5 string; TaskFactory loads task types
            // from these bytes when it cannot resolve them by name.
            _service.AddAssembly(assemblyId, assemblyName, rawAssembly, md5);
        }

        /// <summary>
        /// 根据程序集Id查询程序集信息
        /// </summary>
        /// <param name="assemblyId">程序集ID</param>
        /// <returns></returns>
        public static ScheduleTaskAssembly GetAssembly(string assemblyId)
        {
            // TaskFactory treats a null result, or one without raw bytes, as a missing task type.
            return _service.GetAssembly(assemblyId);
        }

        /// <summary>
        /// 修改一个定时任务示例
        /// </summary>
        /// <param name="taskTemplateName">任务模板名称</param>
        /// <param name="fullTypeName">全限定类名</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="assemblyId">程序集Id</param>
        /// <param name="typeAlias">类型别名</param>
        /// <param name="paramInfoList">参数列表</param>
        public static void UpdateTaskTemplate(string taskTemplateName, string fullTypeName, string assemblyName, string assemblyId, string typeAlias, IList<ParamInfo> paramInfoList)
        {
            _service.UpdateTaskTemplate(taskTemplateName, fullTypeName, assemblyName, assemblyId, typeAlias, paramInfoList);
        }

        /// <summary>
        /// 删除程序集Id程序集信息
        /// </summary>
        /// <param name="assemblyId">程序集ID</param>
        /// <returns></returns>
        public static void DeleteAssembly(string assemblyId)
        {
            _service.DeleteAssembly(assemblyId);
        }
    }
}
