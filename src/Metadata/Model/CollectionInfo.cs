/*
 * Reads the collection flag from a property's DataType, which EntityPropertyInfo sets when the
 * collection attribute is exactly "true".
 */
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model
{
    public static class CollectionInfo
    {
        /// <summary>
        /// 属性的值是否是集合（以逗号分隔保存）。
        /// </summary>
        public static bool IsCollectionProperty(IPropertyInfo propertyInfo)
        {
            return propertyInfo.DataType.IsCollection;
        }
    }
}
