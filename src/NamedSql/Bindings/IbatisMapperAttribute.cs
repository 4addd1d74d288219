/*
 * Attributes that bind a mapper interface and its methods to named statements. The proxy in
 * NamedSqlUtils reads the interface's Namespace and the method's StatementAttribute, joins them as
 * Namespace.Id, and chooses by the attribute's type whether to read rows or count affected rows.
 */
using System;

namespace VALRELIO.Runtime.NamedSql.Bindings
{
    /// <summary>
    /// 标记命名语句接口：Namespace 是语句映射文件的命名空间，方法的语句是 Namespace.Id。
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class IbatisMapperAttribute : Attribute
    {
        public string Namespace { get; set; }
    }

    /// <summary>
    /// 方法运行的语句。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class StatementAttribute : Attribute
    {
        protected StatementAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// 查询一个值或一行：没有行时返回 null（值类型为缺省值）。
    /// </summary>
    public class SelectOneAttribute : StatementAttribute
    {
        public SelectOneAttribute(string id) : base(id) {}
    }

    /// <summary>
    /// 查询多行。
    /// </summary>
    public class SelectListAttribute : StatementAttribute
    {
        public SelectListAttribute(string id) : base(id) {}
    }

    /// <summary>
    /// Insert, Update and Delete read no rows; the method returns the affected row count converted
    /// to its return type, or nothing when it is void.
    /// </summary>
    public class InsertAttribute : StatementAttribute
    {
        public InsertAttribute(string id) : base(id) {}
    }

    public class UpdateAttribute : StatementAttribute
    {
        public UpdateAttribute(string id) : base(id) {}
    }

    public class DeleteAttribute : StatementAttribute
    {
        public DeleteAttribute(string id) : base(id) {}
    }
}
