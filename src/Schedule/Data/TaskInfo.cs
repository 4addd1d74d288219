/*
 * Carries a scheduled task's definition between callers, ScheduleManager and TaskDao. It holds
 * editable settings (name, template, trigger, arguments and flags) and stored run state
 * (timestamps, counters, status) that has only getters. CreateTaskInfo makes a new task with a
 * freshly generated id, and CreateTaskInfoForUpdate wraps an existing id for editing. The internal
 * constructor rebuilds run state read from storage, and the public parameterless constructor
 * leaves TaskId null.
 */
using System;
using System.Collections;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Data
{
    /// <summary>
    /// 定时任务信息
    /// </summary>
    public class TaskInfo
    {
        private string _taskId;
        private bool _isManual;
        private string _taskName;
        private string _description;
        private bool _enabledRecovery;
        /// <summary>
        /// Stored as given, not copied, so callers sharing the same Hashtable see each other's
        /// changes.
        /// </summary>
        private Hashtable _args;
        private string _taskTemplateName;
        private TriggerInfo _triggerInfo;
        private long _userId;
        private string _userName;
        private bool _lockedTaskTemplate;
        private DateTime _createTime;
        private DateTime _modifyTime;
        private DateTime _previousFireTime;
        private DateTime _nextFireTime;
        private int _totalExecuteNumber;
        private int _successExecuteNumber;
        private TaskStatus _taskStatus;
        /// <summary>
        /// Field initializers run before every constructor body, so both flags start as true; only
        /// CreateTaskInfo sets this one from an argument.
        /// </summary>
        private bool _canDeleteOnFinished = true;
        private bool _isParallel = true;

        /// <summary>
        /// 任务ID
        /// </summary>
        public string TaskId
        {
            get { return _taskId; }
        }

        /// <summary>
        /// 是否可以在任务完成后删除
        /// </summary>
        public bool CanDeleteOnFinished
        {
            get { return _canDeleteOnFinished; }
            set { _canDeleteOnFinished = value; }
        }

        /// <summary>
        /// 是否手动任务
        /// </summary>
        public bool IsManual
        {
            get { return _isManual; }
            set { _isManual = value; }
        }

        /// <summary>
        /// 任务名称，未设置时返回任务ID
        /// </summary>
        public string TaskName
        {
            // Falls back to the id when no name is set, so a task created with a null name still
            // shows a label; if both are null the result is null.
            get { return _taskName ?? _taskId; }
            set { _taskName = value; }
        }

        /// <summary>
        /// 任务描述
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// 是否启用恢复
        /// </summary>
        public bool EnabledRecovery
        {
            get { return _enabledRecovery; }
            set { _enabledRecovery = value; }
        }

        /// <summary>
        /// 任务参数
        /// </summary>
        public Hashtable Args
        {
            get { return _args; }
            set { _args = value; }
        }

        /// <summary>
        /// 是否允许并行执行
        /// </summary>
        public bool IsParallel
        {
            get { return _isParallel; }
            set { _isParallel = value; }
        }

        /// <summary>
        /// 任务模板名称
        /// </summary>
        public string TaskTemplateName
        {
            get { return _taskTemplateName; }
            set { _taskTemplateName = value; }
        }

        /// <summary>
        /// 触发器信息
        /// </summary>
        public TriggerInfo TriggerInfo
        {
            get { return _triggerInfo; }
            set { _triggerInfo = value; }
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// 是否锁定任务模板
        /// </summary>
        public bool LockedTaskTemplate
        {
            get { return _lockedTaskTemplate; }
            set { _lockedTaskTemplate = value; }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            // Like the other read-only run-state values below, this is set only by the internal
            // storage constructor. Tasks built any other way report DateTime.MinValue, zero counts
            // and the default TaskStatus.
            get { return _createTime; }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime
        {
            get { return _modifyTime; }
        }

        /// <summary>
        /// 上次执行时间
        /// </summary>
        public DateTime PreviousFireTime
        {
            get { return _previousFireTime; }
        }

        /// <summary>
        /// 下次执行时间
        /// </summary>
        public DateTime NextFireTime
        {
            get { return _nextFireTime; }
        }

        /// <summary>
        /// 执行总次数
        /// </summary>
        public int TotalExecuteNumber
        {
            get { return _totalExecuteNumber; }
        }

        /// <summary>
        /// 执行成功次数
        /// </summary>
        public int SuccessExecuteNumber
        {
            get { return _successExecuteNumber; }
        }

        /// <summary>
        /// 任务状态
        /// </summary>
        public TaskStatus TaskStatus
        {
            get { return _taskStatus; }
        }

        /// <summary>
        /// Leaves every field at its default, including a null TaskId, which TaskDao passes
        /// straight into its statements.
        /// </summary>
        public TaskInfo()
        {
        }

        /// <summary>
        /// 创建新的任务信息
        /// </summary>
        public static TaskInfo CreateTaskInfo(string taskName, string taskTemplateName, bool isManual, bool canDeleteOnFinished, TriggerInfo triggerInfo)
        {
            return new TaskInfo(taskName, taskTemplateName, isManual, canDeleteOnFinished, triggerInfo);
        }

        /// <summary>
        /// 创建用于修改的任务信息
        /// </summary>
        public static TaskInfo CreateTaskInfoForUpdate(string taskId)
        {
            // Only the id is set. ScheduleManager.UpdateTask sends every property of this object
            // on to TaskDao.UpdateTask, so settings that are never assigned go out with their
            // defaults: null, false, zero, or true for the two flags above.
            return new TaskInfo(taskId);
        }

        private TaskInfo(string taskName, string taskTemplateName, bool isManual, bool canDeleteOnFinished, TriggerInfo triggerInfo)
        {
            // The "N" format gives 32 hexadecimal digits without hyphens, instead of the
            // 36-character hyphenated form.
            _taskId = Guid.NewGuid().ToString("N");
            _taskName = taskName;
            _taskTemplateName = taskTemplateName;
            _isManual = isManual;
            _canDeleteOnFinished = canDeleteOnFinished;
            _triggerInfo = triggerInfo;
        }

        /// <summary>
        /// Used when rebuilding a task from storage. It fills the run-state fields that have no
        /// setters and leaves the editable settings to the property setters.
        /// </summary>
        internal TaskInfo(string taskId, DateTime createTime, DateTime modifyTime, DateTime previousFireTime, DateTime nextFireTime, int totalExecuteNumber, int successExecuteNumber, TaskStatus taskStatus)
        {
            _taskId = taskId;
            _createTime = createTime;
            _modifyTime = modifyTime;
            _previousFireTime = previousFireTime;
            _nextFireTime = nextFireTime;
            _totalExecuteNumber = totalExecuteNumber;
            _successExecuteNumber = successExecuteNumber;
            _taskStatus = taskStatus;
        }

        private TaskInfo(string taskId)
        {
            _taskId = taskId;
        }
    }
}
