/*
 * Query objects are created by QueryFactory.Create, which looks at the runtime type of the
 * metadata: an IQueryEntityInfo gets a PlainQuery, and any other entity gets an EntityQuery. Both
 * derive from AbstractQuery, which holds the entity, the data source name, one mutable sort list
 * and the row cap. They differ only in where GetCondition finds its condition: EntityQuery
 * combines conditions added one at a time, while PlainQuery keeps a single settable condition and
 * a join snippet. Sort is an immutable ascending or descending order on one property and can only
 * be built through Asc or Desc.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 实体查询：条件、排序和最多返回的行数（0 表示不限）。
    /// </summary>
    public interface IQuery
    {
        IEntityInfo Entity { get; }

        string DataSourceName { get; }

        IList<Sort> Sorts { get; }

        int MaxResultCount { get; set; }

        void AddSort(Sort sort);

        /// <summary>
        /// 查询的条件，没有条件时为 null。
        /// </summary>
        Condition GetCondition();
    }

    /// <summary>
    /// 持久化实体的查询，分页的起始行从 0 算起。
    /// </summary>
    public interface IEntityQuery : IQuery
    {
        void AddCondition(Condition condition);

        /// <summary>
        /// 作为子查询时选取的列，null 时选取主键。
        /// </summary>
        Projection Projection { get; set; }
    }

    /// <summary>
    /// 查询实体的查询，分页的起始行从 1 算起。
    /// </summary>
    public interface IPlainQuery : IQuery
    {
        Condition Condition { get; set; }
    }

    public interface IQueryEntityExtendInitializer
    {
        /// <summary>
        /// 加在查询实体的 GSQL 之后的连接片段。
        /// </summary>
        string QueryJoinSnippet { get; set; }
    }

    public static class QueryFactory
    {
        /// <summary>
        /// 查询实体得到 IPlainQuery，其它实体得到 IEntityQuery。
        /// </summary>
        public static IQuery Create(IEntityInfo metadata, string dsName)
        {
            // This tests the runtime type of the metadata object, so every QueryEntityInfo that
            // MetadataEngine loads takes this branch.
            if (metadata is IQueryEntityInfo)
            {
                return new PlainQuery(metadata, dsName);
            }
            return new EntityQuery(metadata, dsName);
        }

        private abstract class AbstractQuery : IQuery
        {
            /// <summary>
            /// Sorts returns this same list, so adding through Sorts or through AddSort changes one
            /// shared list, and the order of adding is the order kept.
            /// </summary>
            private readonly List<Sort> _sorts = new List<Sort>();

            protected AbstractQuery(IEntityInfo entity, string dataSourceName)
            {
                Entity = entity;
                DataSourceName = dataSourceName;
            }

            public IEntityInfo Entity { get; private set; }

            public string DataSourceName { get; private set; }

            public IList<Sort> Sorts
            {
                get { return _sorts; }
            }

            /// <summary>
            /// This starts at 0, the int default, which the interface documents as no limit.
            /// </summary>
            public int MaxResultCount { get; set; }

            public void AddSort(Sort sort)
            {
                _sorts.Add(sort);
            }

            public abstract Condition GetCondition();
        }

        private class EntityQuery : AbstractQuery, IEntityQuery
        {
            /// <summary>
            /// This stays null until the first AddCondition call, so GetCondition returns null for
            /// a query that has no conditions.
            /// </summary>
            private Condition _condition;

            public EntityQuery(IEntityInfo entity, string dataSourceName) : base(entity, dataSourceName) {}

            public Projection Projection { get; set; }

            public void AddCondition(Condition condition)
            {
                // Each call combines the new condition with the earlier ones through the &
                // operator that Condition defines. On the first call the left operand is null, so
                // the result depends on how that operator handles null.
                _condition &= condition;
            }

            public override Condition GetCondition()
            {
                return _condition;
            }
        }

        private class PlainQuery : AbstractQuery, IPlainQuery, IQueryEntityExtendInitializer
        {
            public PlainQuery(IEntityInfo entity, string dataSourceName) : base(entity, dataSourceName) {}

            /// <summary>
            /// Setting this replaces any earlier condition; nothing is combined here, unlike
            /// EntityQuery.AddCondition.
            /// </summary>
            public Condition Condition { get; set; }

            public string QueryJoinSnippet { get; set; }

            public override Condition GetCondition()
            {
                return Condition;
            }
        }
    }

    /// <summary>
    /// 按属性排序。
    /// </summary>
    public class Sort
    {
        /// <summary>
        /// The constructor is private, so every Sort comes from Asc or Desc and cannot change after
        /// it is created.
        /// </summary>
        private Sort(string propertyName, bool isDesc, string cultureKey)
        {
            PropertyName = propertyName;
            IsDesc = isDesc;
            CultureKey = cultureKey;
        }

        public string PropertyName { get; private set; }

        public bool IsDesc { get; private set; }

        public string CultureKey { get; private set; }

        /// <summary>
        /// CultureKey is null unless the caller passes one.
        /// </summary>
        public static Sort Asc(string propertyName, string cultureKey = null)
        {
            return new Sort(propertyName, false, cultureKey);
        }

        public static Sort Desc(string propertyName, string cultureKey = null)
        {
            return new Sort(propertyName, true, cultureKey);
        }
    }
}
