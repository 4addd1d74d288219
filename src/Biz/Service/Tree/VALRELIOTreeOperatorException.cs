using System;
using System.Runtime.Serialization;

using VALRELIO.Runtime.Common;


namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// 树结构操作时的异常 
    /// </summary>
    [Serializable]
    public class VALRELIOTreeOperatorException : VALRELIORuntimeException
    {
        /// <summary>
        /// 前缀
        /// </summary>
        private const string PREFIX = "TREEOPERATOR";

        /// <summary>
        /// 构造实例 
        /// </summary>
        /// <param name="errorCode"></param>
        public VALRELIOTreeOperatorException(string errorCode) 
            :base(errorCode, null)
        {
        }

        /// <summary>
        /// 构造实例 
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="parameters"></param>
        public VALRELIOTreeOperatorException(string errorCode, params object[] parameters) 
            : base(errorCode, parameters)
        {
        }

        /// <summary>
        /// 构造实例 
        /// </summary>
        /// <param name="innerException"></param>
        /// <param name="errorCode"></param>
        public VALRELIOTreeOperatorException(Exception innerException, string errorCode) 
            :base(innerException, errorCode, null)
        {
        }

        /// <summary>
        /// 构造实例 
        /// </summary>
        /// <param name="innerException"></param>
        /// <param name="errorCode"></param>
        /// <param name="parameters"></param>
        public VALRELIOTreeOperatorException(Exception innerException, string errorCode, params object[] parameters) 
            : base(innerException, errorCode, parameters)
        {
        }

        protected VALRELIOTreeOperatorException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// 错误码前缀
        /// </summary>
        protected override string ErrorCodePrefix
        {
            // Error code constants in TreeOperatorErrorCode take the form "number$NAME". The
            // prefix returned here is the one this exception type supplies to its base class.
            get { return PREFIX; }
        }
    }

    /// <summary>
    /// 错误代码
    /// </summary>
    public static class TreeOperatorErrorCode
    {
        /// <summary>
        /// 错误。通过编码查找的实体信息无法找到。
        /// </summary>
        public const string ENTITY_NOT_FOUND_BY_CODE = "000001$ENTITY_NOT_FOUND_BY_CODE";
        /// <summary>
        /// 错误。通过ID查找的树父节点的实体信息无法找到。
        /// </summary>
        public const string TREE_PARENT_ENTITY_NOT_FOUND_BY_ID = "000002$TREE_PARENT_ENTITY_NOT_FOUND_BY_ID";
        /// <summary>
        /// 实体编码必须与父实体编码有关联关系，父节点编码！=NULL时，实体编码字符串不能为CODE，该编码为根节点元数据定义属性-1
        /// </summary>
        public const string INSERT_ENTITY_CODE_ERROR = "000003$INSERT_ENTITY_CODE_ERROR";
        /// <summary>
        /// 错误。通过树父节点编码查找的实体信息无法找到。
        /// </summary>
        public const string ENTITY_NOT_FOUND_BY_ENTITYNAME = "000004$ENTITY_NOT_FOUND_BY_ENTITYNAME";
        /// <summary>
        /// 属性名称未定义
        /// </summary>
        public const string PROPERTY_NOT_FOUND_BY_NAME = "000005$PROPERTY_NOT_FOUND_BY_NAME";
        /// <summary>
        /// 列未匹配到属性
        /// </summary>
        public const string COLUMN_NOT_FOUND_BY_PROPERTY = "000006$COLUMN_NOT_FOUND_BY_PROPERTY";
        /// <summary>
        /// 错误。参数为空。
        /// </summary>
        public const string ARGUMENT_IS_NULL_OR_EMPTY = "000007$ARGUMENT_IS_NULL_OR_EMPTY";
        /// <summary>
        /// 错误。移动树时，节点编码已重复。
        /// </summary>
        public const string MOVE_TREE_ERROR_CODE_REPEAT = "000008$MOVE_TREE_ERROR_CODE_REPAID";
        /// <summary>
        /// 错误。通过ID查找的实体信息无法找到。
        /// </summary>
        public const string ENTITY_NOT_FOUND_BY_ID = "000009$ENTITY_NOT_FOUND_BY_ID";
        /// <summary>
        /// 错误。保存节点时发生错误。
        /// </summary>
        public const string SAVE_NODE_ERROR = "000010$SAVE_NODE_ERROR";
        /// <summary>
        /// 错误。树节点某属性为空
        /// </summary>
        public const string PROPERTY_IS_NULL = "000011$PROPERTY_IS_NULL";
        /// <summary>
        /// 错误属性或列值不相等
        /// </summary>
        public static string PROPERTY_VALUE_IS_NOT_EQUALE = "000012$PROPERTY_VALUE_IS_NOT_EQUALE";
    }
}
