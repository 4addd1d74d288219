/*
 * Defines how scripts get members that a type lacks: a resolver returns, for each runtime type,
 * accessors for extra properties and overloads for extra methods. Each accessor reads or writes
 * its property on a given target object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VALRELIO.Runtime.Scripts.Extended
{
    /// <summary>
    /// 为脚本中的对象补充类型上没有的属性和方法。
    /// </summary>
    public interface IObjectExtendedResolver
    {
        /// <summary>
        /// 类型的补充属性，没有时返回 null。
        /// </summary>
        IList<IExtendedAccessor> ResolveProperty(Type type);

        /// <summary>
        /// 类型的补充方法（脚本中的名称与方法），没有时返回 null。
        /// </summary>
        IDictionary<string, IList<MethodInfo>> ResolveMethod(Type type);
    }

    /// <summary>
    /// 补充属性的读写。
    /// </summary>
    public interface IExtendedAccessor
    {
        string PropertyName { get; }

        Type PropertyType { get; set; }

        Type DeclaringType { get; set; }

        object Get(object target);

        void Set(object target, object value);
    }
}
