using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Schedule.Data;
using Quartz;

namespace VALRELIO.Runtime.Schedule.Quartz {
	/// <summary>
	/// 有状态的快照作业类
	/// </summary>
	[PersistJobDataAfterExecution]
	[DisallowConcurrentExecution]
	public class QuartzStatefulJob : BaseQuartzJob {

	}
}
