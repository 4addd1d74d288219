/*
 * Declares the contracts for a cloneable entity list that knows its entity metadata name and
 * merges other lists, and for objects that accept or reject pending changes.
 */
using System;
using System.Collections;

namespace VALRELIO.Runtime.DataObject.Entity.Collections
{
    /// <summary>
    /// 实体的列表。
    /// </summary>
    public interface IEntityList : IList, ICloneable
    {
        /// <summary>
        /// 列表中实体的元数据名。
        /// </summary>
        string GetTypeName();

        void Merge(IEntityList srcList);

        void Merge(IEnumerable srcList);
    }

    /// <summary>
    /// 可以接受或放弃改变的对象。
    /// </summary>
    public interface ICommittable
    {
        void AcceptChanges();

        void RejectChanges();

        bool HasCommittableChanges();
    }
}
