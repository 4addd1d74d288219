/*
 * Enumerations for task parameter types, the outcome of one task run and a task's lifecycle
 * status.
 */
using System;
using VALRELIO.Runtime.NamedSql.Bindings;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule.Data
{
    public enum ParameterTypeCode
    {
        Integer, Double, Float, Decimal, Long, String, DateTime, Boolean
    }

    public enum TaskExecuteStatus
    {
        Failture, Success, Cancel
    }

    public enum TaskStatus
    {
        /// <summary>
        /// Implicit values run from Idle = 0 to Delete = 4, so reordering changes each number.
        /// </summary>
        Idle, Executing, Pause, Complete, Delete
    }
}
