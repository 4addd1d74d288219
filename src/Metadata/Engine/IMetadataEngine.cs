using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据引擎：按全名取元数据对象。
    /// </summary>
    public interface IMetadataEngine
    {
        /// <summary>
        /// 取元数据对象，不存在时抛出 VALRELIOMetadataException。
        /// </summary>
        IRootMetadataObject GetObject(string fullName);

        T GetObject<T>(string fullName) where T : class, IRootMetadataObject;

        /// <summary>
        /// 取元数据对象，不存在或类型不符时返回 null。
        /// </summary>
        T TryGetObject<T>(string fullName) where T : class, IRootMetadataObject;
    }
}
