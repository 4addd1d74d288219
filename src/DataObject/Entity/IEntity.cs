/*
 * Declares the entity contracts: IEntity for name-based access and metadata, IAccessor for indexer
 * access with explicit nulls, and IBaseEntity adding typed accessors and change tracking, all
 * implemented by VALRELIOEntity. ChangeSummary and MultilingualString are value types these
 * members return.
 */
using System.Collections;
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

        /// <summary>
        /// 主键，没有主键值时为 null。
        /// </summary>
        IEntityKey GetEntityKey();

        IList GetList(string propertyName);

        MultilingualString GetMultilingualString(string propertyName);

        void SetMultilingualString(string propertyName, MultilingualString value);

        /// <summary>
        /// 实体持有值的属性名。
        /// </summary>
        string[] GetProperties();

        bool IsNull(string propertyName);

        Dictionary<string, object> ToDictionary();
    }

    /// <summary>
    /// 按属性名读写值。
    /// </summary>
    public interface IAccessor
    {
        object this[string propertyName] { get; set; }

        void SetNull(string propertyName);
    }

    /// <summary>
    /// 持久化的实体：类型化的读写和改变的属性。
    /// </summary>
    public interface IBaseEntity : IEntity
    {
        object Get(string propertyName);

        void Set(string propertyName, object value);

        string GetString(string propertyName);

        void SetString(string propertyName, string value);

        long GetLong(string propertyName);

        int GetInteger(string propertyName);

        bool GetBoolean(string propertyName);

        /// <summary>
        /// 自读取或上次保存以来改变的属性。
        /// </summary>
        ChangeSummary GetChangeSummary();
    }

    /// <summary>
    /// 实体改变的属性。
    /// </summary>
    public class ChangeSummary
    {
        /// <summary>
        /// The names are copied, so the summary does not follow later changes to the entity.
        /// </summary>
        internal ChangeSummary(IEnumerable<string> changedProperties)
        {
            ChangedProperties = new List<string>(changedProperties);
        }

        public IList<string> ChangedProperties { get; private set; }
    }

    /// <summary>
    /// 多语言文本：每种语言（语言键，如 "zh"）一个值，每种语言保存在一列中（列名_语言键）。
    /// </summary>
    [System.Serializable]
    public class MultilingualString : Dictionary<string, string>
    {
    }
}
