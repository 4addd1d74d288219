using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.DataObject
{
    /// <summary>
    /// 取元数据的便捷入口。
    /// </summary>
    public class MetadataHelper
    {
        public static IMetadataEngine GetEngine()
        {
            return MetadataEngineFactory.Engine;
        }
    }
}
