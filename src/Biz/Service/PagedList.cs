using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Biz.Service
{
	/// <summary>
	/// 表示一个分页列表。
	/// </summary>
	/// <typeparam name="TEntity"></typeparam>
	[Serializable]
	public class PagedList<TEntity> : IPagedList<TEntity>, IPagedList, ISerializable
	{
		#region IPagedCollection<T> 成员

		//未接口化的属性

		/// <summary>
		/// 构造PagedList
		/// </summary>
		/// <param name="list"></param>
		/// <param name="totalCount"></param>
		/// <param name="pageSize"></param>
		/// <param name="pageIndex"></param>
		/// <param name="isGreatThanMaxCount">SAAS平台使用总数大于配置的最大查询条数标志</param>
		public PagedList(IList<TEntity> list, int totalCount, int pageSize, int pageIndex, Boolean isGreatThanMaxCount)
		{
			// The list is copied, so later changes to the caller's list do not affect this page. A
			// null list throws here.
			this.entities = new List<TEntity>(list);
			this.totalCount = totalCount;
			this.pageSize = pageSize;
			this.pageIndex = pageIndex;
			this._isGreatThanMaxCount = isGreatThanMaxCount;

			// A totalCount of -1 means the total is unknown. PageCount then stays -1 instead of
			// being computed.
			if (totalCount == -1)
			{
				this.pageCount = -1;
			}
			else
			{
				// Rounded up, at least one page: totalCount 20 with pageSize 10 gives 2, 25 gives 3,
				// 0 gives 1. A pageSize of 0 throws DivideByZeroException.
				this.pageCount = Math.Max(totalCount - 1, 0) / pageSize + 1;
			}
		}

		/// <summary>
		/// 构造PagedList
		/// </summary>
		/// <param name="list"></param>
		/// <param name="totalCount"></param>
		/// <param name="pageSize"></param>
		/// <param name="pageIndex"></param>
		public PagedList(IList<TEntity> list, int totalCount, int pageSize, int pageIndex)
		{
			// Same as the other constructor, but the max-count flag keeps its default of false.
			this.entities = new List<TEntity>(list);
			this.totalCount = totalCount;
			this.pageSize = pageSize;
			this.pageIndex = pageIndex;

			if (totalCount == -1)
			{
				this.pageCount = -1;
			}
			else
			{
				// Same page count rule as above, so both constructors agree for the same inputs.
				this.pageCount = Math.Max(totalCount - 1, 0) / pageSize + 1;
			}
		}

		/// <summary>
		/// 总页数.
		/// </summary>
		public int PageCount
		{
			get { return this.pageCount; }
			set { this.pageCount = value; }
		}

		/// <summary>
		/// 当前分页的页码.
		/// </summary>
		public int PageIndex
		{
			get { return this.pageIndex; }
			set { this.pageIndex = value; }
		}

		/// <summary>
		/// 每页的记录数
		/// </summary>
		public int PageSize
		{
			get { return this.pageSize; }
			set { this.pageSize = value; }
		}

		/// <summary>
		/// 总记录数
		/// </summary>
		public int TotalCount
		{
			get { return this.totalCount; }
			set { this.totalCount = value; }
		}

		/// <summary>
		/// 当前页是第一页吗？
		/// </summary>
		public bool IsFirstPage
		{
			// Page indexes are zero-based, so the first page is index 0.
			get { return pageIndex == 0; }
		}

		/// <summary>
		/// 当前分页是否为最后一页
		/// </summary>
		public bool IsLastPage
		{
			// With an unknown total (pageCount -1), this is true only when pageIndex is -2, so no
			// valid page reports itself as last.
			get { return pageIndex == pageCount - 1; }
		}

		/// <summary>
		/// 当前页的数据
		/// </summary>
		public List<TEntity> Entities
		{
			get
			{
				return entities;
			}
			set
			{
				// The setter keeps the given list as is, without copying it, unlike the
				// constructors.
				this.entities = value;
			}
		}
		
		/// <summary>
		/// SAAS平台总记录数超过配置的最大查询条数标志
		/// </summary>
		public bool IsGreatThanMaxCount
		{
			get { return _isGreatThanMaxCount; }
			set { _isGreatThanMaxCount = value; }
		}

		/// <summary>
		/// 当前页的数据
		/// </summary>
		IList<TEntity> IPagedList<TEntity>.Entities
		{
			// Both interface views return the same List instance as Entities, so changes through
			// either one show in the other.
			get { return this.Entities; }
		}

		/// <summary>
		/// 当前页的数据
		/// </summary>
		IList IPagedList.Entities
		{
			get { return this.Entities; }
		}

		#endregion IPagedCollection<T> 成员
		#region 可序列化支持

		/// <summary>
		/// 实现可序列化的方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected PagedList(SerializationInfo info, StreamingContext context)
		{
			// The keys must match the names written in GetObjectData exactly. A missing key throws
			// SerializationException.
			this.totalCount = info.GetInt32("TotalCount");
			this.pageSize = info.GetInt32("PageSize");
			this.pageIndex = info.GetInt32("PageIndex");
			this.pageCount = info.GetInt32("PageCount");
			this._isGreatThanMaxCount = info.GetBoolean("IsGreatThanMaxCount");
			// This assumes the stored value is a List<TEntity>. Any other type fails the cast.
			this.entities = (List<TEntity>)info.GetValue("Entities", typeof(List<TEntity>));
		}

		/// <summary>
		/// 实现序列化的方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The max-count flag is written with the page.
			info.AddValue("TotalCount", this.totalCount);
			info.AddValue("PageSize", this.pageSize);
			info.AddValue("PageIndex", this.pageIndex);
			info.AddValue("PageCount", this.pageCount);
			info.AddValue("IsGreatThanMaxCount", this._isGreatThanMaxCount);
			info.AddValue("Entities", entities);
		}

		#endregion 可序列化支持

		#region Fields

		private int totalCount; //总记录数
		private int pageSize; //每页显示的记录数
		private int pageIndex; //当前页码
		private int pageCount;//总页数
		private List<TEntity> entities; //要显示的记录列表
		private Boolean _isGreatThanMaxCount; //记录数是否已经超过系统允许的最大记录数

		#endregion Fields
	}
}
