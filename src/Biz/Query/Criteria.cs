/*
 * Gathers the parts of an entity query through chained Add and Set calls: a filter tree, sort
 * order, projected properties and a result limit. ToQuery turns them into an EntityService query.
 * An extra condition and join snippet can be attached only through the explicit
 * IExtendConditionInfo interface, and ToQuery ANDs that condition with the filter's. GetLookup
 * turns the property list into a projection lookup. Custom serialization keeps the filter, sorts
 * and properties, but not the limit or the extended condition.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Entity;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    public class Criteria : IExtendConditionInfo, ISerializable
    {
        private Filter _filter;
        private List<PropertySort> _sorts;
        private List<Property> _properties;
        private int _maxResultCount;

        /// <summary>
        /// These two fields are reachable only through an IExtendConditionInfo cast and are not
        /// written by GetObjectData.
        /// </summary>
        private Condition _condition = null;
        private String _joinSneppet = null;

        public Criteria()
        {
            _sorts = new List<PropertySort>();
            _properties = new List<Property>();
        }

        #region IExtendConditionInfo 成员

        Condition IExtendConditionInfo.Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        String IExtendConditionInfo.JoinSneppet
        {
            get { return _joinSneppet; }
            set { _joinSneppet = value; }
        }
        #endregion

        public Criteria AddSorts(params PropertySort[] sorts)
        {
            _sorts.AddRange(sorts);
            return this;
        }

        public Criteria AddSort(string propertyName, bool isDesc)
        {
            _sorts.Add(PropertySort.New(propertyName, isDesc));
            return this;
        }

        public Criteria AddSortsAsc(params string[] propertyNames)
        {
            // Each name becomes an ascending sort appended after any sorts already present.
            Array.ForEach<string>(propertyNames, (string propertyName) =>
            {
                _sorts.Add(PropertySort.Asc(propertyName));
            });
            return this;
        }

        public Criteria AddSortsDesc(params string[] propertyNames)
        {
            Array.ForEach<string>(propertyNames, (string propertyName) =>
            {
                _sorts.Add(PropertySort.Desc(propertyName));
            });
            return this;
        }

        /// <summary>
        /// Returns a new array, so changes to it do not reach the criteria's own list.
        /// </summary>
        public PropertySort[] Sorts
        {
            get
            {
                return _sorts.ToArray();
            }
        }

        public Criteria AddProperty(params string[] propertyNames)
        {
            Array.ForEach<string>(propertyNames, (string propertyName) =>
            {
                _properties.Add(Property.New(propertyName));
            });
            return this;
        }

        public Criteria AddProperty(params Property[] properties)
        {
            _properties.AddRange(properties);
            return this;
        }

        public Property[] Properties
        {
            get
            {
                return _properties.ToArray();
            }
        }

        public Criteria SetFilter(Filter filter)
        {
            this._filter = filter;
            return this;
        }

        public Filter Filter
        {
            get { return _filter; }
        }

        public int MaxResultCount
        {
            get { return _maxResultCount; }
            set { _maxResultCount = value; }
        }

        /// <summary>
        /// 转换查询对象
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        /// <remarks>
        /// includeOrderBy参数决定是否强制加入关键字排序。
        /// 在查询 DTO 实体（即 includeOrderBy 为 true）时，必须加入关键字排序，因为 DTO 类型有赖于关键字排序进行结果集的抓取。
        /// 而当查询 VO 实体时，则不需要强制加入关键字排序。
        /// </remarks>
        public EntityService.Query.IQuery ToQuery(IEntityInfo metadata, bool includeOrderBy, String dsName = "default")
        {
            EntityService.Query.IQuery query = EntityService.Query.QueryFactory.Create(metadata, dsName);

            Filter filter = this.Filter;
            Condition condition = filter == null ? null : filter.ToCondition();

            //附加DataAuth和DataFire的条件
            condition &= ((IExtendConditionInfo)this).Condition;

            // A condition is attached only if one exists. Entity queries add it, while plain
            // queries have it assigned and also receive the join snippet. A query of neither kind
            // gets no condition.
            if (condition != null)
            {
                if (query is IEntityQuery)
                {
                    ((IEntityQuery)query).AddCondition(condition);
                }
                else if (query is IPlainQuery)
                {
                    ((IPlainQuery)query).Condition = condition;

                    ((IQueryEntityExtendInitializer)query).QueryJoinSnippet = ((IExtendConditionInfo)this).JoinSneppet;
                }
            }

            // Caller sorts are added first, in their order, and existKeyLookup records whether any
            // of them already sorts by the entity key property.
            IList<PropertySort> sorts = this._sorts;
            IEntityKeyInfo entitykey = metadata.EntityKey;
            bool existKeyLookup = false;
            string keyName = entitykey == null ? null : entitykey.PropertyName;

            if (sorts != null && sorts.Count > 0)
            {
                foreach (PropertySort propertySort in sorts)
                {
                    if (!existKeyLookup && propertySort.PropertyName == keyName)
                    {
                        existKeyLookup = true;
                    }
                    query.AddSort(propertySort.ToSort(metadata));
                }
            }

            //如果排序中没有包含主键，则加入主键ASC排序，保证分页时数据的正确性
            if (includeOrderBy && !existKeyLookup && keyName != null)
            {
                // Example: with key Id, includeOrderBy true and sorts [Name desc], the query sorts
                // by Name desc and then Id asc. With sorts [Id desc], nothing is added. With no
                // entity key, no sort is added.
                query.AddSort(Sort.Asc(entitykey.PropertyName));
            }

            // The limit is copied unchanged; a Criteria that was never given one passes 0.
            query.MaxResultCount = this._maxResultCount;

            return query;
        }

        /// <summary>
        /// Restores only the three serialized fields, so the limit comes back as 0 and the extended
        /// condition and join snippet as null.
        /// </summary>
        protected Criteria(SerializationInfo info, StreamingContext context)
        {
            _filter = (Filter)info.GetValue("Filter", typeof(Filter));
            _sorts = (List<PropertySort>)info.GetValue("Sorts", typeof(List<PropertySort>));
            _properties = (List<Property>)info.GetValue("Properties", typeof(List<Property>));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Filter", _filter);
            info.AddValue("Sorts", _sorts);
            info.AddValue("Properties", _properties);
        }

        internal ProjectionLookup GetLookup()
        {
            return GetLookup(_properties);
        }

        /// <summary>
        /// Returns null, not an empty lookup, for a null or empty list. Each property adds one
        /// Include or Exclude projection, chosen by its flag and keyed by its relation path and
        /// name.
        /// </summary>
        internal static ProjectionLookup GetLookup(IList<Property> properties)
        {
            ProjectionLookup lookup = null;
            if (properties != null && properties.Count > 0)
            {
                lookup = new ProjectionLookup();
                foreach (var property in properties)
                {
                    lookup.AddProjection(property.Include ? ProjectionMode.Include : ProjectionMode.Exclude, property.RelationPath, property.PropertyName);
                }
            }
            return lookup;
        }
    }
}
