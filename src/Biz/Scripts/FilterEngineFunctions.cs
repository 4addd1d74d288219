/*
 * Builds a script-callable filter on the placeholder field "$" that matches dates from
 * DateTimeUtils.GetAppFirstDayOfWeek() up to, but not including, seven days later.
 */
using System;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.Scripts
{
	[ScriptFunctions("filterEngine")]
	class FilterEngineFunctions
	{
		[Script("CurrentWeek")]
		[return: ScriptReturnType("System.DateTime", null)]
		public static PartialFilter CurrentWeek()
		{
			DateTime weekStart = DateTimeUtils.GetAppFirstDayOfWeek();
			DateTime nextWeek = weekStart.AddDays(7);

			return new PartialFilter(Filter.GreatEqual("$", weekStart) & Filter.LessThan("$", nextWeek));
		}
	}
}
