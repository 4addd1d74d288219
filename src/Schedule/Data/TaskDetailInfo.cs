/*
 * Holds the record of one task execution. The constructor is internal to the assembly and sets
 * every field. Afterwards only Remark and HostName can be changed, and the other values are
 * exposed through getters only.
 */
using System;

namespace VALRELIO.Runtime.Schedule.Data
{
    public class TaskDetailInfo
    {
        public long TaskDetailId { get { return _taskDetailId; } }

        public string TaskId { get { return _taskId; } }

        public DateTime ScheduledFireTime { get { return _scheduledFireTime; } }

        public DateTime FireTime { get { return _fireTime; } }

        public TaskExecuteStatus Status { get { return _status; } }

        public double Duration { get { return _duration; } }

        public string Remark { get { return _remark; } set { _remark = value; } }

        public string HostName { get { return _hostName; } set { _hostName = value; } }

        /// <summary>
        /// Every value is stored exactly as passed, with no checks, so a null task id, remark or
        /// host name is kept as null.
        /// </summary>
        internal TaskDetailInfo(long taskDetailId,string taskId,DateTime scheduledFireTime,DateTime fireTime,double duration,
            TaskExecuteStatus status,string remark,string hostName)
	    {
            this._taskDetailId = taskDetailId;
            this._taskId = taskId;
            this._scheduledFireTime = scheduledFireTime;
            this._fireTime = fireTime;
            this._duration = duration;
            this._status = status;
            this._remark = remark;
            this._hostName = hostName;
	    }

        #region privates
        private long _taskDetailId;
        private string _taskId;
        private DateTime _scheduledFireTime;
        private DateTime _fireTime;
        private TaskExecuteStatus _status;
        private double _duration;
        private string _remark;
        private string _hostName;
        #endregion
    }
}
