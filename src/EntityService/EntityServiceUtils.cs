/*
 * Reads and writes entities as GSQL text. Each statement gets a fresh GSqlContext that maps
 * property names to columns and collects values as :_pN parameters, and ConnectionHelper runs the
 * text with those parameters in a command disposed afterwards. Queries read from the entity's
 * table, or for a query entity from its own GSQL wrapped as derived table Q, with Source, Where
 * and OrderBy supplying the shared clauses. Select lists columns through Columns and reads them
 * back through ReadValue over one running index, so both must walk properties and cultures in the
 * same order. Inserts and updates then accept the entity's changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.GSql.Client.ADO;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Query.SelectBuilder;

namespace VALRELIO.Runtime.EntityService
{
    /// <summary>
    /// 实体的读写：查询写成带参数的 GSQL，在持久化实体的表上，或在查询实体的 GSQL 上（作为子查询 Q）执行，
    /// 在当前事务范围内进行。大字段（Text）属性只在 ExpandLobProperties 时读取。
    /// </summary>
    public static class EntityServiceUtils
    {
        #region 查询

        public static int Count(string dataSourceName, IQuery query)
        {
            var context = new GSqlContext(query.Entity, new Dictionary<string, object>());
            // Uses the same source and WHERE clause as Select but no ORDER BY or LIMIT, so
            // MaxResultCount does not cap the count.
            string gsql = "SELECT COUNT(*) FROM " + Source(query) + Where(query, context);
            return Convert.ToInt32(Scalar(dataSourceName, gsql, context.Parameters));
        }

        /// <summary>
        /// 查询的第一个实体，没有时返回 null。
        /// </summary>
        public static T SelectEntity<T>(string dataSourceName, IQuery query, ProjectionLookup lookup) where T : IEntity
        {
            // Asks Select for at most one row from offset 0; an empty result gives default(T),
            // which is null for entity classes.
            return Select<T>(dataSourceName, query, lookup, 0, 1).FirstOrDefault();
        }

        public static T SelectEntity<T>(string dataSourceName, IEntityKey key, ProjectionLookup lookup) where T : IEntity
        {
            // Builds a one-condition query on the key property, then reuses the query path so the
            // lookup applies as usual.
            IEntityInfo entity = MetadataHelper.Instance.GetEntityInfo(key.EntityName);
            var query = (IEntityQuery)QueryFactory.Create(entity, dataSourceName);
            query.AddCondition(Condition.Equal(entity.EntityKey.PropertyName, key.Value));
            return SelectEntity<T>(dataSourceName, query, lookup);
        }

        public static IList<T> SelectEntityList<T>(string dataSourceName, IQuery query, ProjectionLookup lookup) where T : IEntity
        {
            // Limit 0 means no page size: Select then caps at MaxResultCount when it is set,
            // otherwise it reads every row.
            return Select<T>(dataSourceName, query, lookup, 0, 0);
        }

        /// <summary>
        /// 一页实体：起始行对 IEntityQuery 从 0 算起，对 IPlainQuery 从 1 算起；不超过 MaxResultCount。
        /// </summary>
        public static IList<T> SelectEntityList<T>(string dataSourceName, IQuery query, int startIndex, int pageSize, ProjectionLookup lookup) where T : IEntity
        {
            // Both query kinds become a 0-based offset; startIndex 1 on an IPlainQuery and
            // startIndex 0 on an IEntityQuery both start at the first row.
            int offset = query is IPlainQuery ? startIndex - 1 : startIndex;
            if (query.MaxResultCount > 0)
            {
                // Trims the page so it stops at MaxResultCount: with MaxResultCount 100, offset 90
                // and pageSize 20 this gives 10; offset 120 gives -20, clamped to 0. A pageSize of
                // 0 also ends as an empty list, without touching the database.
                pageSize = Math.Max(0, Math.Min(pageSize, query.MaxResultCount - offset));
                if (pageSize == 0) return new List<T>();
            }
            return Select<T>(dataSourceName, query, lookup, offset, pageSize);
        }

        /// <summary>
        /// 读取实体的大字段属性。
        /// </summary>
        public static void ExpandLobProperties(string dataSourceName, IEntity entity, string[] lobs)
        {
            IEntityInfo info = MetadataHelper.Instance.GetEntityInfo(entity.GetTypeName());
            var query = (IEntityQuery)QueryFactory.Create(info, dataSourceName);
            query.AddCondition(Condition.Equal(info.EntityKey.PropertyName, entity.GetEntityKey().Value));
            var context = new GSqlContext(info, new Dictionary<string, object>());
            // Columns come from context.Column, so a multilingual property yields only the current
            // culture's column; reader index i matches lobs[i].
            var columns = lobs.Select(name => context.Column(name)).ToList();
            using (var command = ConnectionHelper.CreateCommand(dataSourceName, "SELECT " + string.Join(", ", columns) + " FROM " + Source(query) + Where(query, context), context.Parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Only the first row is read; when the key matches no row, the entity is left
                // unchanged.
                if (reader.Read())
                {
                    for (int i = 0; i < lobs.Length; i++)
                    {
                        ((VALRELIOEntity)entity).SetLoaded(lobs[i], GSqlContext.FromDbValue(reader[i], info[lobs[i]].DataType));
                    }
                }
            }
        }

        private static IList<T> Select<T>(string dataSourceName, IQuery query, ProjectionLookup lookup, int offset, int limit) where T : IEntity
        {
            IEntityInfo info = query.Entity;
            var context = new GSqlContext(info, new Dictionary<string, object>());
            string keyName = info.EntityKey == null ? null : info.EntityKey.PropertyName;
            // Without a lookup, every non-Text persistent property is read; with one,
            // ProjectionLookup decides, told whether the property is the key and whether it is
            // Text.
            var properties = Persistent(info)
                .Where(p => lookup == null ? p.DataType.BasicType != BasicDataType.Text : lookup.Selects(p.Name, p.Name == keyName, p.DataType.BasicType == BasicDataType.Text))
                .ToList();
            var columns = new List<string>();
            foreach (var p in properties)
            {
                // A multilingual property adds one column per supported culture, which ReadValue
                // later consumes in the same order.
                columns.AddRange(Columns(p));
            }
            var gsql = new StringBuilder("SELECT ").Append(string.Join(", ", columns)).Append(" FROM ").Append(Source(query))
                .Append(Where(query, context)).Append(OrderBy(query, context));
            if (query.MaxResultCount > 0 && limit == 0)
            {
                limit = query.MaxResultCount;
            }
            if (limit > 0 || offset > 0)
            {
                // With an offset but no limit, the statement gets LIMIT -1; offset 40 gives "
                // LIMIT -1 OFFSET 40". With neither, no LIMIT clause is added.
                gsql.Append(" LIMIT ").Append(limit > 0 ? limit : -1).Append(" OFFSET ").Append(offset);
            }

            var result = new List<T>();
            using (var command = ConnectionHelper.CreateCommand(dataSourceName, gsql.ToString(), context.Parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each row becomes a new entity of the query's type, filled through SetLoaded;
                    // column is the running reader index shared with ReadValue.
                    AbstractEntity entity = EntityFactory.CreateEntity(info.FullName);
                    int column = 0;
                    foreach (var p in properties)
                    {
                        entity.SetLoaded(p.Name, ReadValue(reader, ref column, p));
                    }
                    // The cast goes through object because C# does not convert a class type
                    // straight to a type parameter; a T the entity does not implement throws
                    // InvalidCastException.
                    result.Add((T)(object)entity);
                }
            }
            return result;
        }

        /// <summary>
        /// 子查询的 GSQL：选取其投影（缺省为主键），参数与外层查询共用。
        /// </summary>
        internal static string SubSelect(IEntityQuery query, GSqlContext outer)
        {
            // Sharing the outer parameter dictionary keeps names unique: if the outer statement
            // already holds _p0, the subquery's first value becomes _p1.
            GSqlContext context = outer.For(query.Entity);
            // Without a projection, the subquery selects the key column, which needs the entity to
            // have a key.
            Projection projection = query.Projection ?? Projection.New(query.Entity.EntityKey.PropertyName);
            return "SELECT " + projection.ToGSql(context) + " FROM " + Source(query) + Where(query, context);
        }

        private static string Source(IQuery query)
        {
            var persistent = query.Entity as IPersistentEntityInfo;
            if (persistent != null)
            {
                return persistent.Table.DbTableName;
            }
            // A query entity's own GSQL is generated with ':' as the parameter prefix and an empty
            // ORDER BY list, then wrapped as derived table Q followed by any join snippet; sorting
            // is left to the outer ORDER BY.
            var builder = new GSqlBuilder((IQueryEntityInfo)query.Entity, ":", "");
            builder.SelectBuilder.LocalSql.OrderBy = new List<string>();
            var join = query as IQueryEntityExtendInitializer;
            return "(" + builder.ToGsql(null) + ") Q" + (join == null || join.QueryJoinSnippet == null ? "" : " " + join.QueryJoinSnippet);
        }

        private static string Where(IQuery query, GSqlContext context)
        {
            Condition condition = query.GetCondition();
            return condition == null ? "" : " WHERE " + condition.ToGSql(context);
        }

        private static string OrderBy(IQuery query, GSqlContext context)
        {
            if (query.Sorts.Count == 0)
            {
                return "";
            }
            // A sort without its own culture key falls back in Column to the current culture, so a
            // multilingual property sorts by the current language's column.
            return " ORDER BY " + string.Join(", ", query.Sorts.Select(s => context.Column(s.PropertyName, s.CultureKey) + (s.IsDesc ? " DESC" : " ASC")));
        }

        #endregion

        #region 修改

        /// <summary>
        /// 插入实体；long 或 int 主键没有值时取表名序列的下一个值。
        /// </summary>
        public static int InsertEntity(string dataSourceName, IEntity entity)
        {
            var info = MetadataHelper.Instance.GetPersistentEntityInfo(entity.GetTypeName());
            var key = info.EntityKey;
            // A Long or Int key that is null or 0 counts as unset and takes the next value of the
            // sequence named after the table, converted to the key's runtime type before it is
            // stored.
            if (key != null && (key.DataType.BasicType == BasicDataType.Long || key.DataType.BasicType == BasicDataType.Int)
                && Convert.ToInt64(entity[key.PropertyName] ?? 0L) == 0)
            {
                long id = GSqlDataAccess.GetNextSequence(info.Table.DbTableName, dataSourceName);
                entity[key.PropertyName] = Convert.ChangeType(id, key.DataType.BasicRuntimeType);
            }
            var context = new GSqlContext(info, new Dictionary<string, object>());
            var columns = new List<string>();
            var values = new List<string>();
            // Only properties the entity holds a value for are written; the other columns are
            // omitted from the INSERT.
            foreach (var p in Persistent(info).Where(p => ((VALRELIOEntity)entity).HasValue(p.Name)))
            {
                AddColumnValues(p, entity[p.Name], context, columns, values);
            }
            string gsql = "INSERT INTO " + info.Table.DbTableName + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
            // Changes are accepted only after this returns; if Execute throws, the entity keeps
            // its pending changes.
            int rows = Execute(dataSourceName, gsql, context.Parameters);
            ((VALRELIOEntity)entity).AcceptChanges();
            return rows;
        }

        /// <summary>
        /// 按主键更新实体持有的全部属性，ignoreProperties 中的属性除外。
        /// </summary>
        public static int UpdateEntity(string dataSourceName, IEntity entity, params string[] ignoreProperties)
        {
            // Every property the entity holds a value for is written unless named in
            // ignoreProperties; Update always leaves the key out of SET.
            return Update(dataSourceName, entity, p => ((VALRELIOEntity)entity).HasValue(p) && !ignoreProperties.Contains(p));
        }

        /// <summary>
        /// 按主键更新实体自读取或上次保存以来改变的属性；没有改变时不访问数据库。
        /// </summary>
        public static int SaveEntityChanges(string dataSourceName, IBaseEntity entity)
        {
            // Only changed properties are written; with none, Update sends nothing and returns 0
            // but still accepts changes.
            return Update(dataSourceName, entity, entity.GetChangeSummary().ChangedProperties.Contains);
        }

        public static int DeleteEntity(string dataSourceName, string entityName, Condition condition)
        {
            var info = MetadataHelper.Instance.GetPersistentEntityInfo(entityName);
            var context = new GSqlContext(info, new Dictionary<string, object>());
            // A null condition adds no WHERE, so every row of the table is deleted.
            string gsql = "DELETE FROM " + info.Table.DbTableName + (condition == null ? "" : " WHERE " + condition.ToGSql(context));
            return Execute(dataSourceName, gsql, context.Parameters);
        }

        private static int Update(string dataSourceName, IEntity entity, Func<string, bool> selects)
        {
            var info = MetadataHelper.Instance.GetPersistentEntityInfo(entity.GetTypeName());
            string keyName = info.EntityKey.PropertyName;
            var context = new GSqlContext(info, new Dictionary<string, object>());
            var columns = new List<string>();
            var values = new List<string>();
            // The key is excluded from SET because it identifies the row in the WHERE clause.
            foreach (var p in Persistent(info).Where(p => p.Name != keyName && selects(p.Name)))
            {
                AddColumnValues(p, entity[p.Name], context, columns, values);
            }
            int rows = 0;
            if (columns.Count > 0)
            {
                string sets = string.Join(", ", columns.Select((c, i) => c + " = " + values[i]));
                // The key condition uses the same context after the SET values, so with two
                // columns the values are :_p0 and :_p1 and the key is :_p2.
                string gsql = "UPDATE " + info.Table.DbTableName + " SET " + sets + " WHERE " + Condition.Equal(keyName, entity[keyName]).ToGSql(context);
                rows = Execute(dataSourceName, gsql, context.Parameters);
            }
            ((VALRELIOEntity)entity).AcceptChanges();
            // Returns 0 when no statement was sent.
            return rows;
        }

        #endregion

        #region 列与值

        private static IEnumerable<IPropertyInfo> Persistent(IEntityInfo info)
        {
            // Only properties implementing IPropertyExpression map to columns, and every read and
            // write here goes through this filter.
            return info.GetAllProperties().Where(p => p is IPropertyExpression);
        }

        /// <summary>
        /// 属性的列：多语言属性每种支持的语言一列。
        /// </summary>
        private static IEnumerable<string> Columns(IPropertyInfo property)
        {
            var expression = (IPropertyExpression)property;
            if (property.IsMultilingual)
            {
                // Takes the first compiled field for each culture in SupportedCultures order, the
                // same list ReadValue walks.
                return SystemInfo.Instance.SupportedCultures.Select(c => expression.CompileDataFieldExpression(c.Name)[0]);
            }
            return expression.CompileDataFieldExpression(null);
        }

        private static void AddColumnValues(IPropertyInfo property, object value, GSqlContext context, List<string> columns, List<string> values)
        {
            if (property.IsMultilingual)
            {
                // Writes one column per culture present in the value, not per supported culture; a
                // null value writes no columns for the property.
                foreach (var text in (MultilingualString)value ?? new MultilingualString())
                {
                    columns.Add(((IPropertyExpression)property).CompileDataFieldExpression(text.Key)[0]);
                    values.Add(context.Value(text.Value));
                }
                return;
            }
            // Single throws unless a non-multilingual property compiles to exactly one field.
            columns.Add(Columns(property).Single());
            values.Add(context.Value(value));
        }

        private static object ReadValue(DbDataReader reader, ref int column, IPropertyInfo property)
        {
            if (property.IsMultilingual)
            {
                var text = new MultilingualString();
                foreach (var culture in SystemInfo.Instance.SupportedCultures)
                {
                    // Advances the shared index once per supported culture; a DBNull leaves that
                    // culture unset, so all-null columns give an empty MultilingualString rather
                    // than null.
                    object value = reader[column++];
                    if (!(value is DBNull)) text[culture.Name] = Convert.ToString(value);
                }
                return text;
            }
            return GSqlContext.FromDbValue(reader[column++], property.DataType);
        }

        #endregion

        #region 执行

        private static int Execute(string dataSourceName, string gsql, Dictionary<string, object> parameters)
        {
            using (var command = ConnectionHelper.CreateCommand(dataSourceName, gsql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static object Scalar(string dataSourceName, string gsql, Dictionary<string, object> parameters)
        {
            using (var command = ConnectionHelper.CreateCommand(dataSourceName, gsql, parameters))
            {
                // ExecuteScalar returns the first column of the first row; Count converts it with
                // Convert.ToInt32.
                return command.ExecuteScalar();
            }
        }

        #endregion
    }
}
