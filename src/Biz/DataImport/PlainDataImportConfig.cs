/*
 * Config type that makes the factory choose the flat, non-tree importer.
 */
namespace VALRELIO.Runtime.Biz.DataImport
{
    [System.Serializable]
    public class PlainDataImportConfig : DataImportConfig
    {


    }
}
