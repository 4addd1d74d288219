/*
 * Marks a single method, not inherited by overrides, with the transaction type it needs. The type
 * comes from the chosen constructor and can be replaced afterwards through the read/write
 * property.
 */
using System;



using VALRELIO.Runtime.Metadata.Common;

using VALRELIO.Runtime.Metadata;


namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 标注指定Service的方法是需要事务支持的
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// 定义方法事务类型属性
        /// </summary>
        private TransactionType _methodTransactionType;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public TransactionAttribute()
        {
            // With no argument, the method defaults to Required.
            _methodTransactionType = TransactionType.Required;
        }

        /// <summary>
        /// 带参数的构造函数，参数为事务类型
        /// </summary>
        /// <param name="type"></param>
        public TransactionAttribute(TransactionType type)
        {
            _methodTransactionType = type;
        }

        /// <summary>
        /// 方法事务类型
        /// </summary>
        public TransactionType MethodTransactionType
        {
            get { return _methodTransactionType; }
            // Because the property is public and settable, it can also be given as a named
            // argument when the attribute is applied.
            set { _methodTransactionType = value; }
        }
    }
}
