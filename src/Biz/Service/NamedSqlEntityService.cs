/*
 * Runs a named SQL statement for one entity type against a configurable data source and returns
 * the result as an entity. Both interface versions of InvokeNamedSql forward to one private
 * method. That method publishes a BeforeQuery event, selects through NamedSqlUtils using the data
 * source, the metadata name, the statement id and the parameters, and then publishes AfterQuery.
 * Both events receive the same argument dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Event;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.GSql;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.NamedSql;

namespace VALRELIO.Runtime.Biz.Service
{
    internal class NamedSqlEntityService<TEntity> : VALRELIOService, INamedSqlEntityService, INamedSqlEntityService<TEntity>
        where TEntity : IEntity
    {
        private string _metadataName;

        /// <summary>
        /// Queries go to the data source named "default" unless DataSourceName is set first.
        /// </summary>
        private string _dataSourceName = "default";


        public NamedSqlEntityService(string metadataName)
        {
            _metadataName = metadataName;
        }

        protected internal override string GetMetadataName()
        {
            return _metadataName;
        }


        public string EntityName
        {
            get => _metadataName;
            // EntityName and GetMetadataName read this same field, so setting EntityName changes
            // both the entity that is queried and the name sent with events.
            set => _metadataName = value;
        }

        public string DataSourceName
        {
            get => _dataSourceName;
            set => _dataSourceName = value;
        }

        IEntity INamedSqlEntityService.InvokeNamedSql(string sqlId, NamedSqlParameters parameters)
        {
            return InvokeNamedSql(sqlId, parameters);
        }

        TEntity INamedSqlEntityService<TEntity>.InvokeNamedSql(string sqlId,
            NamedSqlParameters parameters)
        {
            return InvokeNamedSql(sqlId, parameters);
        }

        private TEntity InvokeNamedSql(string sqlId, NamedSqlParameters parameters)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(nameof(sqlId), sqlId);
            dict.Add(nameof(parameters), parameters);

            Publish("BeforeQuery", "InvokeNamedSql", EventType.Before, dict);
            TEntity result = NamedSqlUtils.SelectEntity<TEntity>(_dataSourceName, _metadataName, sqlId, parameters);
            // No try block surrounds the select, so if it throws, AfterQuery is never published;
            // subscribers get the argument dictionary, not the result.
            Publish("AfterQuery", "InvokeNamedSql", EventType.After, dict);
            return result;
        }

        private void Publish(string eventName, string methodName, EventType type,
            IDictionary<string, object> dict)
        {
            EventEngine.Publish(this, eventName, methodName, GetMetadataName(), type, dict);
        }
    }
}
