/*
 * Builds subquery conditions. SubQueryFilter maps its operator to SQL text and to a projection of
 * the outer property, and takes the inner query from SubCriteria. SubCriteria keeps a Criteria and
 * a persistent entity name, resolves that entity's metadata and data source when ToEntityQuery is
 * called, and projects the criteria's first property when it has one.
 */
using System.Linq;
using VALRELIO.Runtime.Biz.Query.Factory;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{

    internal class SubQueryFilter : Filter
    {
        #region common props

        public string PropertyName { get; set; }
        public SubCriteria SubCriteria { get; set; }
        public SubQueryOperatorType Operator { get; set; }
        public string CultureKey { get; set; }

        #endregion

        public override Condition ToCondition()
        {
            return new SubQueryCondition
                       {
                           Projection = GetProjection(),
                           Op = GetOperationString(),
                           SubQuery = SubCriteria.ToEntityQuery()
                       };
        }

        private Projection GetProjection()
        {
            // Exists and NotExists only test the subquery, so they get an empty expression instead
            // of the outer property; In and NotIn project PropertyName with CultureKey.
            switch (Operator)
            {
                case SubQueryOperatorType.Exists:
                case SubQueryOperatorType.NotExists:
                    return Projection.NewExpression("");
                default:
                    return Projection.New(PropertyName, CultureKey);
            }
        }

        private string GetOperationString()
        {
            // Any operator value other than these four throws NotSupportedException, which
            // ToCondition hits after the projection has already been built.
            switch (Operator)
            {
                case SubQueryOperatorType.In:
                    return " in ";
                case SubQueryOperatorType.NotIn:
                    return " not in ";
                case SubQueryOperatorType.Exists:
                    return " exists ";
                case SubQueryOperatorType.NotExists:
                    return "not exists";
                default:
                    throw new System.NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Subquery for detached Criteria
    /// </summary>
    internal class SubCriteria
    {
        private Criteria _criteria;
        private string _persistentEntityName;

        private SubCriteria(Criteria criteria, string persistentEntityName)
        {
            _criteria = criteria;
            _persistentEntityName = persistentEntityName;
        }

        public IEntityQuery ToEntityQuery()
        {
            // Metadata and data source are looked up from the stored name at call time, not when
            // the SubCriteria is created.
            var metadata = DataObject.MetadataHelper.Instance.GetPersistentEntityInfo(_persistentEntityName);
            var dsName = Service.ServiceFactory.GetServiceDataSourceName(_persistentEntityName);
            var query = (IEntityQuery)_criteria.ToQuery(metadata, false, dsName);
            // Only the first added property becomes the projection; with none added, the query
            // keeps whatever projection ToQuery gave it.
            var property = _criteria.Properties.FirstOrDefault();
            if (property != null)
                query.Projection = Projection.New(property.PropertyName, property.CultureKey);
            return query;
        }

        /// <summary>
        /// 创建一个子查询条件
        /// </summary>
        /// <param name="filter">子查询的过滤条件</param>
        /// <param name="propertyName">如果为多个选择全部属性即为null</param>
        /// <param name="persistentEntityName">持久化对象名字，可带命名空间</param>
        /// <param name="cultureKey">属性多语言选项</param>
        public static SubCriteria FromCriteria(Filter filter, string propertyName, string persistentEntityName,
                                               string cultureKey = null)
        {
            // The filter is set on a fresh Criteria, and a property is added only when
            // propertyName is not null or empty.
            var criteria = new Criteria().SetFilter(filter);
            if (!string.IsNullOrEmpty(propertyName))
                criteria.AddProperty(Property.New(propertyName, cultureKey));
            return new SubCriteria(criteria, persistentEntityName);
        }

    }
}
