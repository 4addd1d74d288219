/*
 * Imports every row as a new entity, inserted through one entity session inside a transaction
 * scope opened with RequiresNew. Complete is called only after all rows are inserted, so any
 * conversion or script error leaves the scope uncompleted.
 */
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Entity;
using VALRELIO.Runtime.Scripts;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.Biz.DataImport
{
    class PlainDataImporter : DataImporter
    {
        PlainDataImportConfig _config;

        public PlainDataImporter(PlainDataImportConfig config)
        {
            _config = config;
        }
        public override void ImportData(DataToImport data)
        {
            using (DefaultTransactionScope scope = new DefaultTransactionScope(PropagationOption.RequiresNew))
            {

                List<PropertyMapping> mappings = GetPropertyMappings(data, _config);

                IScriptEngine engine = ScriptEngineManager.Manager.GetDefaultEngine();

                // The session is opened on the data source the service layer uses for this entity.
                IEntitySessionFactory esf = EntitySessionFactory.GetSessionFactory(ServiceFactory.GetServiceDataSourceName(_config.EntityName), true);

                IEntitySession session = esf.GetSession();

                var entityInfo = DataObject.MetadataHelper.Instance.GetPersistentEntityInfo(_config.EntityName);

                // Starting at -1 makes the first row index 0 in conversion errors.
                int rowIndex = -1;
                foreach (string[] rowData in data.DataRows)
                {
                    rowIndex++;
                    IScriptContext ctx = InitIScriptContext(data.Columns, rowData);
                    AbstractEntity entity = EntityFactory.CreateEntity(_config.EntityName);
                    for (int i = 0; i < rowData.Length; i++)
                    {
                        // Cells with no mapping are skipped, leaving those properties at their
                        // defaults.
                        if (mappings[i] == null)
                        {
                            continue;
                        }

                        SetPropertysValue(entity, rowData[i], data.Columns[i], mappings[i], ctx, engine, entityInfo, rowIndex);
                    }
                    session.Insert(entity);
                }

                scope.Complete();

            }
        }
    }
}
