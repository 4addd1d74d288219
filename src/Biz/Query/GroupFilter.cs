/*
 * Holds an ordered list of child filters joined by one And or Or type, and turns that tree into
 * condition objects or text. ToCondition builds one junction and adds each child's own condition,
 * so nested groups recurse to any depth. AddFilter returns the same instance so calls can be
 * chained, and InnerClone copies the tree child by child.
 */
using VALRELIO.Runtime.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Query
{
    /// <summary>
    /// 组过滤器(可以多级嵌套)
    /// </summary>
    [Serializable]
	public class GroupFilter : Filter
	{	
		//内部的查询过滤器
		private List<Filter> _filters;
		//分组类型
		private GroupFilterType _groupType;
		
		/// <summary>
		/// 获取所有过滤器(只读)
		/// </summary>
		public ReadOnlyCollection<Filter> Filters
		{
			get
			{
				// Each read wraps the live list without copying it, so a wrapper taken earlier
				// also shows filters added later through AddFilter.
				return new ReadOnlyCollection<Filter>(_filters);
			}
		}
		
		/// <summary>
		/// 添加查询过滤器
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
        public GroupFilter AddFilter(Filter filter)
        {
            // Null filters are dropped silently, and the same group is returned so calls chain,
            // e.g. group.AddFilter(a).AddFilter(b).
            if (filter != null)
            {
                _filters.Add(filter);
            }
            return this;
        }

        internal GroupFilter(GroupFilterType groupType, params Filter[] filters)
        {
            // The params array is copied into a new list, so later changes to the caller's array
            // do not reach the group.
            _filters = new List<Filter>(filters);
            _groupType = groupType;
        }
        internal GroupFilter(GroupFilterType groupType)
        {
            _filters = new List<Filter>();
            _groupType = groupType;
        }

        #region 属性
        /// <summary>
        /// 获取组合查询的类型
        /// </summary>
        public GroupFilterType GroupType
        {
            get { return _groupType; }
        }
        /// <summary>
        /// 获取子查询数量
        /// </summary>
        public int Count
        {
            get { return _filters.Count; }
        }
        #endregion
		
		public override VALRELIO.Runtime.EntityService.Conditions.Condition ToCondition()
		{
			EntityService.Conditions.Junction condition = null;
			// And maps to a conjunction and Or to a disjunction; the children are then added in
			// list order, each converting itself, so a nested group produces a nested junction.
			switch (_groupType)
			{
				case GroupFilterType.And:
					condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Conjunction() ;
					break;
				case GroupFilterType.Or:
					condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Disjunction() ;
					break;
			}
			foreach(var f in _filters)
			{
				condition.Add(f.ToCondition()) ;
			}
			
			return condition ;
		}
		
		#region 序列化

		protected GroupFilter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the same two keys that OnGetObjectData writes; base state is restored by
			// the base constructor.
			_filters = (List<Filter>)info.GetValue("Filters", typeof(List<Filter>));
			_groupType = (GroupFilterType)info.GetValue("GroupType", typeof(GroupFilterType));
		}

		protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Filters", _filters);
			info.AddValue("GroupType", _groupType);
		}

        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            // The separator goes before every child except the first: three children A, B and C
            // under And give "A And B And C".
            foreach (Filter f in _filters)
            {
                if (buff.Length > 0)
                {
                    buff.Append(" ").Append(_groupType).Append(" ");
                }
                buff.Append(f.ToString());
            }
            return buff.ToString();
        }
		
		public new GroupFilter Clone()
		{
			return (GroupFilter) base.Clone() ;
		}
		
		/// <summary>
		/// 深度拷贝
		/// </summary>
		/// <returns></returns>
		protected override Filter InnerClone()
		{
			var clone = new GroupFilter(_groupType) ;
			if (_filters != null)
            {
				foreach (var f in _filters)
				{
					// Each child is cloned through its own Clone, so nested groups are copied
					// deeply; a null child passes through AddFilter as null and is dropped.
					clone.AddFilter(f == null ? null : f.Clone()) ;
				}
			}
			return clone ;
		}
		
		#endregion 序列化

        
	}
}
