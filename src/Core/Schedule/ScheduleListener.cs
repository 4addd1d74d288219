/*
 * Ties the task scheduler to the runtime lifecycle. On start it installs a new Quartz-based
 * provider on ScheduleManager and starts it. On refresh it restarts that provider, and on stop it
 * shuts the provider down and clears it, so refresh and stop depend on a start having run first.
 */
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Schedule;

namespace VALRELIO.Runtime.Core.Schedule {
	/// <summary>
	/// 任务调度监听器
	/// </summary>
	public class ScheduleListener : AbstractRuntimeListener {

		/// <summary>
		/// 获取日志操作类。
		/// </summary>
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ScheduleListener>();

		/// <summary>
		/// 覆盖RuntimeListener的OnStart方法。
		/// </summary>
		public override void OnStart(RuntimeEventArgs e) {
            logger.WriteSystemLog(LogLevel.Info, "加载Task Schedule运行期监听器配置: OnStart");
            ScheduleManager.Provider = new VALRELIO.Runtime.Schedule.Quartz.QuartzScheduleProvider();
            ScheduleManager.Provider.Start();
        }

		/// <summary>
		/// 覆盖RuntimeListener的OnRefresh方法。
		/// </summary>
		public override void OnRefresh(RuntimeEventArgs e) {
            logger.WriteSystemLog(LogLevel.Info, "重新加载Task Schedule运行期监听器配置: OnRefresh");
            // Restart stops and then starts again, which re-reads the task configuration and
            // rebuilds the scheduler.
            ScheduleManager.Provider.Restart();
        }

		/// <summary>
		/// 覆盖RuntimeListener的OnStop方法。
		/// </summary>
		public override void OnStop(RuntimeEventArgs e) {
            logger.WriteSystemLog(LogLevel.Info, "停止Task Schedule运行期监听器配置: OnRefresh");
            ScheduleManager.Provider.Stop();
            ScheduleManager.Provider = null;
		}
	}
}
