/*
 * Serializable import settings shared by both import kinds: the target entity name and the list
 * linking source columns to destination properties, each optionally computed by a script
 * expression.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Biz.DataImport
{
    [System.Serializable]
    public abstract class DataImportConfig
    {
        public string EntityName { get; set; }

        public List<PropertyMapping> PropertyMappings { get; private set; }

        public DataImportConfig()
        {
            this.PropertyMappings = new List<PropertyMapping>();
        }

    }

    [System.Serializable]
    public class PropertyMapping
    {
        public string DestProperty { get; set; }

        public string SrcColumn { get; set; }

        public string SrcExpr { get; set; }
    }
}
