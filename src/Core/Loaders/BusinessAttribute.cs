/*
 * An attribute that ties a service interface or class to a metadata name and a runtime mode, with
 * StronglyType as the default. Derived types do not inherit it.
 */
using System;

namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 服务的运行方式。
    /// </summary>
    public enum MetadataRuntimeType
    {
        StronglyType,
        Remote
    }

    /// <summary>
    /// 标记服务接口（或服务类）对应的元数据名。
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public class BusinessAttribute : Attribute
    {
        /// <summary>
        /// A shorthand that selects the StronglyType mode.
        /// </summary>
        public BusinessAttribute(string metadataName)
            : this(metadataName, MetadataRuntimeType.StronglyType)
        {
        }

        public BusinessAttribute(string metadataName, MetadataRuntimeType runtimeType)
        {
            MetadataName = metadataName;
            RuntimeType = runtimeType;
        }

        public string MetadataName { get; private set; }

        public MetadataRuntimeType RuntimeType { get; private set; }
    }
}
