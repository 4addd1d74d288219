using System.Collections.Generic;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体：按属性名保存值。
    /// </summary>
    public interface IEntity
    {
        object this[string propertyName] { get; set; }

        /// <summary>
        /// 实体的元数据名。
        /// </summary>
        string GetTypeName();

        IEntityKey GetEntityKey();

        object Get(string propertyName);

        void Set(string propertyName, object value);

        string GetString(string propertyName);

        void SetString(string propertyName, string value);

        long GetLong(string propertyName);

        int GetInteger(string propertyName);

        bool GetBoolean(string propertyName);

        MultilingualString GetMultilingualString(string propertyName);

        void SetMultilingualString(string propertyName, MultilingualString value);

        /// <summary>
        /// 自读取或上次保存以来改变的属性。
        /// </summary>
        ChangeSummary GetChangeSummary();
    }

    /// <summary>
    /// 持久化的实体。
    /// </summary>
    public interface IBaseEntity : IEntity
    {
    }

    /// <summary>
    /// 实体改变的属性。
    /// </summary>
    public class ChangeSummary
    {
        internal ChangeSummary(IEnumerable<string> changedProperties)
        {
            ChangedProperties = new List<string>(changedProperties);
        }

        public IList<string> ChangedProperties { get; private set; }
    }
}
