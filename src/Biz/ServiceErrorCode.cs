/*
 * Holds the error codes for service lookup, remote calls, configuration, permissions, queries and
 * validation as string constants. Each value is a six-digit number, a dollar sign, and a symbolic
 * name equal to the constant's own name. Numbers run from 000001 to 000022 in declaration order,
 * with no gaps.
 */
namespace VALRELIO.Runtime.Biz
{
    public static class ServiceErrorCode
    {
        /// <summary>
        /// Numbers 000001 to 000007 also appear in EventErrorCode, so the name after the dollar
        /// sign is what tells codes from the two classes apart.
        /// </summary>
        public const string RPC_CALL_FAILURE = "000001$RPC_CALL_FAILURE";
        public const string NOT_FOUND_SERVICE = "000002$NOT_FOUND_SERVICE";
        public const string INSTANCIATE_SERVICE_FAILURE = "000003$INSTANCIATE_SERVICE_FAILURE";
        public const string NOT_FOUND_REMOTE_HOST = "000004$NOT_FOUND_REMOTE_HOST";
        public const string MISSING_METADATA_ATTRIBUTE = "000005$MISSING_METADATA_ATTRIBUTE";
        public const string NOT_FOUND_SERVICE_INTERFACE_RUNTIME_CLASS = "000006$NOT_FOUND_SERVICE_INTERFACE_RUNTIME_CLASS";
        /// <summary>
        /// The numbering does not group codes by category; the general unknown-error code sits
        /// among the specific ones.
        /// </summary>
        public const string UNKNOWN_ERROR = "000007$UNKNOWN_ERROR";
        public const string RPC_SERVICE_START_FAILURE = "000008$RPC_SERVICE_START_FAILURE";
        public const string INIT_RPC_CLIENT_FAILURE = "000009$INIT_RPC_CLIENT_FAILURE";
        public const string NOT_FOUND_SERVICE_METHOD = "000010$NOT_FOUND_SERVICE_METHOD";
        public const string CONVERT_CONTEXT_FAILURE = "000011$CONVERT_CONTEXT_FAILURE";
        /// <summary>
        /// Three property-related codes differ in scope: 000012 for a property missing from a query
        /// plan, 000013 for a missing property name, and 000017 for a property with no matching
        /// column.
        /// </summary>
        public const string QUERY_PLAN_PROPERTY_NAME_NOT_EXIST = "000012$QUERY_PLAN_PROPERTY_NAME_NOT_EXIST";
        public const string PROPERTY_NAME_NOT_EXIST = "000013$PROPERTY_NAME_NOT_EXIST";
        /// <summary>
        /// 通讯方式错误。
        /// </summary>
        public const string CLIENT_CALLINGMODE_IS_ERROR = "000014$CLIENT_CALLINGMODE_IS_ERROR";      
        /// <summary>
        /// 没有对应的配置内容
        /// </summary>
        public const string NOT_FOUND_CONFIG = "000015$NOT_FOUND_CONFIG";     
        /// <summary>
        /// 没有对应的权限资源内容
        /// </summary>
        public const string AUTHORIZE_DATA_ERROR = "000016$AUTHORIZE_DATA_ERROR";      
        /// <summary>
        /// 根据属性没有找到对应的字段信息
        /// </summary>
        public const string PROPERTY_NOT_FOUND_COLUMNNAME = "000017$PROPERTY_NOT_FOUND_COLUMNNAME";      
        /// <summary>
        /// 调用服务时报错
        /// </summary>
        public const string CALL_SERVICE_ERROR = "000018$CALL_SERVICE_ERROR";
        /// <summary>
        /// 服务类型必须是接口类型
        /// </summary>
        public const string SERVICE_TYPE_MUST_INTERFACE = "000019$SERVICE_TYPE_MUST_INTERFACE";
        /// <summary>
        /// 没有找到排序信息
        /// </summary>
        public const string NOT_FOUND_SORT_INFO = "000020$NOT_FOUND_SORT_INFO";
        /// <summary>
        /// 不能查询抽象实体
        /// </summary>
        public const string QUERY_INCLUDE_ABSTRACT_ENTITY = "000021$QUERY_INCLUDE_ABSTRACT_ENTITY";
        /// <summary>
        /// 结束时间不能先于开始时间
        /// </summary>
        public const string END_TIME_CANNOT_BE_BEFORE_START_TIME = "000022$END_TIME_CANNOT_BE_BEFORE_START_TIME";
    }
}
