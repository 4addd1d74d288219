/*
 * Adapts Quartz's standard ADO job-store delegate for GSql: trigger acquisition is limited with a
 * TOP clause, and booleans are stored as 1 and 0.
 */
using System;
using Quartz.Impl.AdoJobStore;

namespace VALRELIO.Runtime.Schedule.Quartz
{
  /// <summary>
  /// GSql数据库类型
  /// </summary>
  internal class GSqlAdoDelegate : StdAdoDelegate
  {
    protected override string GetSelectNextTriggerToAcquireSql(int maxCount)
    {
      string sql = StdAdoConstants.SqlSelectNextTriggerToAcquire;
      // Example: with maxCount 5, 'SELECT ...' becomes 'SELECT TOP 5 ...' once the leading SELECT
      // keyword is cut from the standard query.
      return "SELECT TOP " + maxCount + " " +
        sql.Substring("SELECT".Length);
    }

    public override object GetDbBooleanValue(bool booleanValue)
    {
      return Convert.ToInt32(booleanValue);
    }

    public override bool GetBooleanFromDbValue(object columnValue)
    {
      if (columnValue == null)
      {
        return false;
      }
      else
      {
        // Null reads as false, and so does any value other than 1.
        return (Convert.ToInt32(columnValue) == 1) ? true : false;
      }
    }
  }
}
