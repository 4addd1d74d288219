using System;

namespace VALRELIO.Runtime.Metadata.Common
{
    /// <summary>
    /// 标记由元数据生成的服务方法。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GeneratedAttribute : Attribute
    {
    }
}
