/*
 * Base for importers, holding the per-row steps they share. A subclass first calls
 * GetPropertyMappings to line up a mapping with each column. Then, for every row, it builds a
 * script context from InitIScriptContext and sets each mapped property through SetPropertysValue.
 */
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Entity;
using VALRELIO.Runtime.Scripts;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Biz.Service.Tree;

namespace VALRELIO.Runtime.Biz.DataImport
{
    public abstract class DataImporter
    {
        public abstract void ImportData(DataToImport data);

        protected void SetPropertysValue(AbstractEntity entity, string colData, string colName, PropertyMapping pm, IScriptContext ctx, IScriptEngine engine, IPersistentEntityInfo entityInfo, int rowIndex)
        {
            IPropertyInfo propertyInfo = entityInfo[pm.DestProperty];
            object value = colData;
            // A script expression replaces the cell value; it runs in the row's context, where
            // every column name is a parameter holding that row's cell.
            if (!string.IsNullOrEmpty(pm.SrcExpr))
            {
                value = engine.Run(ctx, pm.SrcExpr);
            }

            // Null or empty values leave the property untouched, so a blank cell keeps the
            // entity's default instead of failing conversion.
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                entity[pm.DestProperty] = VALRELIO.Runtime.Biz.DataImport.ConvertType.GetValue(value, propertyInfo, rowIndex, colName);
            }
        }

        protected IScriptContext InitIScriptContext(List<string> Columns, string[] rowData)
        {
            IScriptContext ctx = ScriptEngineManager.Manager.CreateContext();

            for (int i = 0; i < Columns.Count; i++)
            {
                // rowData must have at least as many entries as Columns, matched by position.
                ctx.SetParameter(Columns[i], rowData[i]);
            }

            return ctx;

        }

        protected List<PropertyMapping> GetPropertyMappings(DataToImport data, DataImportConfig _config)
        {
            List<PropertyMapping> mappings = new List<PropertyMapping>();
            foreach (string colName in data.Columns)
            {
                // An unmapped column adds null, keeping mappings[i] aligned with Columns[i]; with
                // duplicate SrcColumn entries the first one wins.
                PropertyMapping pm = _config.PropertyMappings.FirstOrDefault(f => f.SrcColumn == colName);
                mappings.Add(pm);
            }
            return mappings;
        }
    }
}
