/*
 * Maps schedule persistence statements to methods. These create, read, update and delete tasks,
 * record per-run task details, register task templates, and store task assemblies as raw bytes.
 * The attribute on each method names the statement it runs. Task and detail lists each pair with a
 * _Count statement that takes the same dictionary type, so one filter dictionary can serve both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.NamedSql.Bindings;
using VALRELIO.Runtime.Schedule.Triggers;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Runtime.Schedule.Data
{
    /// <summary>
    /// Every statement name here is looked up in the "VALRELIO.Runtime.Schedule" mapper namespace.
    /// </summary>
    [IbatisMapper(Namespace = "VALRELIO.Runtime.Schedule")]
    public interface IScheduleDataService
    {
        /// <summary>
        /// Takes CreateTime as well as ModifyTime; UpdateTask below passes the same fields minus
        /// CreateTime, so an update never supplies a creation time.
        /// </summary>
        [Insert("CreateTask")]
        void CreateTask(
        string TaskId,
        string TaskName,
        string Desc,
        bool CanDeleteOnFinished,
        bool IsManual,
        string TaskTemplateName,
        bool EnabledRecovery,
        Hashtable Args,
        bool IsParallel,
        Int64 UserId,
        string UserName,
        TaskStatus Status,
        TriggerInfo TriggerInfo,
        DateTime CreateTime,
        DateTime ModifyTime,
        DateTime NextFireTime);

        [SelectOne("GetTaskInfo")]
        TaskInfo GetTaskInfo(string TaskId);

        [Update("UpdateTask")]
        void UpdateTask(
        string TaskId,
        string TaskName,
        string Desc,
        bool CanDeleteOnFinished,
        bool IsManual,
        string TaskTemplateName,
        bool EnabledRecovery,
        Hashtable Args,
        bool IsParallel,
        Int64 UserId,
        string UserName,
        TaskStatus Status,
        TriggerInfo TriggerInfo,
        DateTime ModifyTime,
        DateTime NextFireTime);

        [Update("UpdateTaskStatus")]
        void UpdateTaskStatus(string TaskId, TaskStatus Status);

        /// <summary>
        /// Unlike UpdateTaskStatus, this passes an expected FromStatus to the statement along with
        /// the new status.
        /// </summary>
        [Update("UpdateTaskStatusFrom")]
        void UpdateTaskStatusFrom(string TaskId, TaskStatus Status, TaskStatus FromStatus);

        /// <summary>
        /// Passes the next and previous fire times together with a success flag.
        /// </summary>
        [Update("UpdateTaskExecuteResult")]
        void UpdateTaskExecuteResult(string TaskId, DateTime NextFireTime, DateTime PreviousFireTime, bool Success);

        [SelectList("GetTaskInfoList")]
        IList<TaskInfo> GetTaskInfoList(IDictionary dict);

        [SelectOne("GetTaskInfoList_Count")]
        int GetTaskInfoListCount(IDictionary dict);

        /// <summary>
        /// DirectDeleteTask and DirectDeleteTaskDetail are both keyed by TaskId, so one id reaches
        /// a task and its detail rows.
        /// </summary>
        [Delete("DirectDeleteTask")]
        void DirectDeleteTask(string TaskId);

        /// <summary>
        /// TaskDetailID is supplied by the caller; the method is void, so no generated id comes
        /// back from the insert.
        /// </summary>
        [Insert("CreateTaskDetail")]
        void CreateTaskDetail(Int64 TaskDetailID, string TaskId, DateTime ScheduledFireTime, DateTime FireTime, double Duration, TaskExecuteStatus Status, string Remark, string HostName);

        [SelectList("GetTaskDetailList")]
        IList<TaskDetailInfo> GetTaskDetailList(IDictionary dict);

        [SelectOne("GetTaskDetailList_Count")]
        int GetTaskDetailListCount(IDictionary dict);

        [Delete("DirectDeleteTaskDetail")]
        void DirectDeleteTaskDetail(string TaskId);



        [Insert("RegisterTaskTemplate")]
        void RegisterTaskTemplate(
             string TaskTemplateName,
             string FullTypeName,
             string AssemblyName,
             string AssemblyId,
             string TypeAlias,
             List<ParamInfo> ParamInfoList,
             bool IsSystem, bool IsEnabled);

        /// <summary>
        /// Changes only a template's enabled flag.
        /// </summary>
        [Update("UpdateTaskTemplate")]
        void UpdateTaskTemplate(
            string TaskTemplateName,
            bool IsEnabled);

        [SelectOne("GetTaskTemplate")]
        ScheduleTaskTemplate GetTaskTemplate(string TaskTemplateName);

        [SelectList("GetTaskTemplateList")]
        IList<ScheduleTaskTemplate> GetTaskTemplateList(bool IncludeAll);


        /// <summary>
        /// Stores the assembly bytes with an MD5 string under the id that templates carry as
        /// AssemblyId.
        /// </summary>
        [Insert("AddAssembly")]
        void AddAssembly(
            string AssemblyId, string AssemblyName, byte[] RawAssembly, string MD5);

        [SelectOne("GetAssembly")]
        ScheduleTaskAssembly GetAssembly(string AssemblyId);

        /// <summary>
        /// This shares the C# name UpdateTaskTemplate but maps to the UpdateTaskTemplate2
        /// statement. The overload that the argument list picks decides which statement runs.
        /// </summary>
        [Update("UpdateTaskTemplate2")]
        void UpdateTaskTemplate(
            string TaskTemplateName,
             string FullTypeName,
             string AssemblyName,
             string AssemblyId,
             string TypeAlias,
             IList<ParamInfo> ParamInfoList);

        [Delete("DeleteAssembly")]
        void DeleteAssembly(string AssemblyId);
    }
}
