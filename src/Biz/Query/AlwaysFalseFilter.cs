/*
 * Two constant filters that translate to the entity service's always-false and always-true
 * conditions; Filter.AlwaysFalse and Filter.AlwaysTrue create new instances of them.
 */
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.Biz.Query
{
	/// <summary>
	/// 永假过滤器
	/// 当用于And时其行为类似于0，用于Or时类似于Null
	/// </summary>
	class AlwaysFalseFilter : Filter
	{
		public override Condition ToCondition()
		{
			return Condition.AlwaysFalse();
		}
	}

	/// <summary>
	/// 永真过滤器
	/// 当用于And时其行为类似于Null，用于Or时类似于1
	/// </summary>
	class AlwaysTrueFilter : Filter
	{
		public override Condition ToCondition()
		{
			return Condition.AlwaysTrue();
		}
	}
}
