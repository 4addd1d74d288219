/*
 * Contract for a scheduler backend that starts, stops and restarts, and manages jobs by task id;
 * create and update return a DateTime.
 */
using System;
using VALRELIO.Runtime.Schedule.Data;

namespace VALRELIO.Runtime.Schedule
{
    public interface IScheduleProvider
    {
        void Start();

        void Stop();

        void Restart();

        DateTime CreateAndScheduleJob(TaskInfo task);


        void DeleteJob(string taskId);

        void PauseJob(string taskId);

        void ResumeJob(string taskId);

        DateTime UpdateJob(TaskInfo task);
    }
}
