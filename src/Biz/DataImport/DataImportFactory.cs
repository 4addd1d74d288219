/*
 * Chooses the importer by the config's runtime type, checking the tree config before the plain
 * one; a null config throws ArgumentNullException and any other DataImportConfig subclass throws
 * InvalidCastException.
 */
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.DataImport
{
    public class DataImportFactory
    {
        public static DataImporter CreateImporter(DataImportConfig config)
        {
            if (config == null)
            {
                throw new System.ArgumentNullException("配置文件不能为null值！");
            }

            if (config is TreeDataImportConfig)
            {
                return new TreeDataImporter((TreeDataImportConfig)config);
            }
            if (config is PlainDataImportConfig)
            {
                return new PlainDataImporter((PlainDataImportConfig)config);
            }

            throw new System.InvalidCastException("配置文件转化失败！");
        }
    }
}
