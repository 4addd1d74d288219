/*
 * Wraps an IList of entities so that scripts see EntityWrapper objects while the underlying list
 * keeps the raw entities. The indexer and the enumerator wrap each IEntity element as it is read,
 * and the indexer setter unwraps a wrapper before storing it. The remaining IList, ICollection,
 * IEntityList and ICommittable members forward to the inner list, casting it to IEntityList,
 * ICommittable or ICloneable where needed. The aggregate methods run a script expression once per
 * element on the shared "entityWrapper" engine, setting the element as parameter $ in a context
 * created for that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Entity.Collections;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.Biz.Scripts.Wrappers.Emit;

namespace VALRELIO.Runtime.Biz.Scripts.Wrappers
{
    /// <summary>
    /// 数据对象元数据循环对象包装类
    /// </summary>
    public class EntityListWrapper : IEntityList, ICommittable
    {
        /// <summary>
        /// The engine is fetched once, when the type is initialized, and is shared by every
        /// instance and every aggregate call.
        /// </summary>
        private static IScriptEngine Engine = ScriptEngineManager.Manager.GetScriptEngine("entityWrapper", true);

        #region Private variables

        private IList _innerList;

        #endregion //Private variables

        protected internal IList Target
        {
            get { return _innerList; }
        }

        public EntityListWrapper(IList list)
        {
            _innerList = list;
        }

        #region 重载的属性、方法

        /// <summary>
        /// 获取实体列表指定索引处的单条数据对象包装实体
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public object this[int index]
        {
            // An element that is already an EntityWrapper, or is not an IEntity at all, is
            // returned unchanged; any other IEntity is wrapped through EntityWrapper.Create.
            get
            {
                object entity = _innerList[index];
                if (!(entity is EntityWrapper) && entity is IEntity)
                {
                    entity = EntityWrapper.Create((IEntity)entity);
                }
                return entity;
            }
            // Storing a wrapper unwraps it to its Target, so the inner list holds raw entities,
            // which is what the getter expects.
            set
            {
                if (value is EntityWrapper)
                {
                    value = ((EntityWrapper)value).Target;
                }
                _innerList[index] = value;
            }
        }

        /// <summary>
        /// 实体列表长度
        /// </summary>
        public int Count
        {
            get { return _innerList.Count; }
        }

        /// <summary>
        /// Every element must be an IEntity, since the foreach cast throws InvalidCastException
        /// otherwise; wrapped elements are yielded as they are and the others are wrapped.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (IEntity entity in _innerList)
            {
                yield return entity is EntityWrapper ? entity : EntityWrapper.Create(entity);
            }
        }

        #endregion//重载的属性、方法

        #region 重载的不修改的方法

        /// <summary>
        /// 过滤器列表扩展方法
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IList ___(string filter)
        {
            // One context serves all elements, and $ is overwritten before each evaluation.
            var sc = ScriptEngineManager.Manager.CreateContext();
            IList result = new ArrayList();
            // Enumerating this rather than the inner list binds $ to the wrapped element, and that
            // wrapped element is what goes into the result.
            foreach (IEntity item in this)
            {
                sc.SetParameter("$", item);
                // The filter must evaluate to a bool; a null or non-boolean result makes the
                // unboxing cast throw.
                if ((bool)Engine.Run(sc, "with($){" + filter + "}"))
                {
                    result.Add(item);
                }
            }
            // The new list already holds wrappers, so reading it later returns those same wrapper
            // objects instead of wrapping again.
            return new EntityListWrapper(result);
        }

        #endregion //重载的不修改的方法

        #region 重载的修改的方法

        #region IList 成员

        public int Add(object value)
        {
            return _innerList.Add(value);
        }

        public void Clear()
        {
            _innerList.Clear();
        }

        public bool Contains(object value)
        {
            return _innerList.Contains(value);
        }

        public int IndexOf(object value)
        {
            return _innerList.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            _innerList.Insert(index, value);
        }

        public bool IsFixedSize
        {
            get { return _innerList.IsFixedSize; }
        }

        public bool IsReadOnly
        {
            get { return _innerList.IsReadOnly; }
        }

        public void Remove(object value)
        {
            _innerList.Remove(value);
        }

        public void RemoveAt(int index)
        {
            _innerList.RemoveAt(index);
        }
        #endregion

        #region ICollection

        public void CopyTo(Array array, int index)
        {
            _innerList.CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return _innerList.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return _innerList.SyncRoot; }
        }

        #endregion //ICollection

        #region IEntityList 成员

        public string GetTypeName()
        {
            // Requires the inner list to implement IEntityList, or the cast throws
            // InvalidCastException; the same holds for the other IEntityList, ICommittable and
            // ICloneable members below.
            return ((IEntityList)_innerList).GetTypeName();
        }

        public void Merge(IEntityList srcList)
        {
            ((IEntityList)_innerList).Merge(srcList);
        }

        public void Merge(IEnumerable srcList)
        {
            ((IEntityList)_innerList).Merge(srcList);
        }

        public void AcceptChanges()
        {
            ((ICommittable)((IEntityList)_innerList)).AcceptChanges();
        }

        public void RejectChanges()
        {
            ((ICommittable)((IEntityList)_innerList)).RejectChanges();
        }

        public bool HasCommittableChanges()
        {
            return ((ICommittable)((IEntityList)_innerList)).HasCommittableChanges();
        }

        #endregion//IEntityList 成员

        #region ICloneable 成员

        public object Clone()
        {
            // Returns the inner list's clone, not a new EntityListWrapper.
            return ((ICloneable)((IEntityList)_innerList)).Clone();
        }

        #endregion//ICloneable 成员

        #endregion //重载的修改的方法

        /// <summary>
        /// 计算字段求和值
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object Sum(string expression, string defaultValue = null)
        {
            // Assigning this makes the loop use the wrapping enumerator, so $ is an EntityWrapper.
            IList entityList = this;
            double total = 0.00;
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                var value = Engine.Run(sc, "with($){" + expression + "}");
                // If a result is null and no defaultValue was given, the whole sum stops and
                // returns null, dropping what was added so far. With a defaultValue, the default
                // is parsed as a double and used instead, and a non-numeric default makes
                // double.Parse throw FormatException.
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        return value;
                    }
                    value = double.Parse(defaultValue);
                }
                // An int or decimal result is converted to double.
                value = Convert.ToDouble(value);
                total = total + (double)value;
            }
            // An empty list gives 0.
            return total;
        }

        /// <summary>
        /// 计算一组字段的最小值
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object Min(string expression, string defaultValue = null)
        {
            IList entityList = this;
            // min starts at 0, but the first element's value replaces it through isfirst, so 0
            // comes back only for an empty list or a true minimum of 0.
            double min = 0.00;
            bool isfirst = true;
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                var value = Engine.Run(sc, "with($){" + expression + "}");
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        return value;
                    }
                    value = double.Parse(defaultValue);
                }
                // An int or decimal result is converted to double.
                value = Convert.ToDouble(value);
                // Example: values 5, 3, 8 give min 5 after the first element, then 3, and 3 is
                // returned.
                if (isfirst)
                {
                    min = (double)value;
                    isfirst = false;
                }

                if (min > (double)value)
                {
                    min = (double)value;
                }
            }
            return min;
        }

        /// <summary>
        /// 计算一组字段的最大值
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object Max(string expression, string defaultValue = null)
        {
            IList entityList = this;
            // As in Min, the first value replaces the 0 start, so values -4 and -2 give -2 rather
            // than 0.
            double max = 0.00;
            bool isfirst = true;
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                var value = Engine.Run(sc, "with($){" + expression + "}");
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        return value;
                    }
                    value = double.Parse(defaultValue);
                }
                // An int or decimal result is converted to double.
                value = Convert.ToDouble(value);
                if (isfirst)
                {
                    max = (double)value;
                    isfirst = false;
                }

                if (max < (double)value)
                {
                    max = (double)value;
                }
            }
            return max;
        }

        /// <summary>
        /// 计算一组字段的平均值
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object Avg(string expression, string defaultValue = null)
        {
            IList entityList = this;
            double total = 0.00;
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                var value = Engine.Run(sc, "with($){" + expression + "}");
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        return value;
                    }
                    value = double.Parse(defaultValue);
                }
                // An int or decimal result is converted to double.
                value = Convert.ToDouble(value);
                total = total + (double)value;
            }
            // Divides by the Count of all elements, so an empty list gives 0.0 / 0, which is NaN.
            // Example: values 2, 4, 9 give 15 / 3 = 5.
            return total / entityList.Count;
        }

        /// <summary>
        /// 获取一组字段包括空值在内的不同值
        /// </summary>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public IList Distinct(string defaultValue = null)
        {
            // Compares the elements produced by the wrapping enumerator with Enumerable.Distinct's
            // default equality comparer and returns them as a List<object>.
            return this.Cast<object>().Distinct().ToList();
        }

        /// <summary>
        /// 计算结果集个数
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object CollectionCount(string expression, string defaultValue = null)
        {
            IList entityList = this;
            int total = 0;
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                // The result is discarded, so the returned count equals the number of elements
                // whatever the expression yields, unless evaluation throws.
                Engine.Run(sc, "with($){" + expression + "}");
                total++;
            }
            return total;
        }

        /// <summary>
        /// 计算字段表达式逐行返回不同结果
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public IList If(string expression, string defaultValue = null)
        {
            IList entityList = this;
            IList newList = new List<object>();
            var sc = ScriptEngineManager.Manager.CreateContext();
            foreach (IEntity entity in entityList)
            {
                sc.SetParameter("$", entity);
                var value = Engine.Run(sc, "with($){" + expression + "}");
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        // A null result with no defaultValue makes the whole call return null
                        // rather than a partial list.
                        return null;
                    }
                    // The default is stored as a double while other results keep whatever type the
                    // engine returned, so the list can mix types.
                    value = double.Parse(defaultValue);
                }
                newList.Add(value);
            }
            return newList;
        }
    }
}
