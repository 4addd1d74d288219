/*
 * Holds the error codes for event-handling failures as string constants, each made of a six-digit
 * number, a dollar sign and a symbolic name.
 */
namespace VALRELIO.Runtime.Biz.Event
{
    public static class EventErrorCode
    {
        /// <summary>
        /// Numbers here run from 000001 to 000007; ServiceErrorCode reuses the same numbers, so
        /// only the symbolic part tells the two sets apart.
        /// </summary>
        public const string EVENT_GETEVENTOPERATION_FAILURE =
            "000001$EVENT_GETEVENTOPERATION_FAILURE";

        public const string NOT_FOUND_SUBSCRIBER = "000002$NOT_FOUND_SUBSCRIBER";

        public const string EVENT_INITCONFIG_FAILURE = "000003$EVENT_INITCONFIG_FAILURE";

        public const string EVENT_GETEVENTMETADATA_FAILURE =
            "000004$EVENT_GETEVENTMETADATA_FAILURE";
        public const string EVENT_GETEVENTNAME_FAILURE = "000005$EVENT_GETEVENTNAME_FAILURE";
        public const string CREATE_EVENTITEM_ERROR_REGEX_IS_NULL = "000006$CREATE_EVENTITEM_ERROR_REGEX_IS_NULL";
        /// <summary>
        /// 创建 EventItem 参数 regex 重复
        /// </summary>
        public const string CREATE_EVENTITEM_ERROR_KEY_IS_REPEAT = "000007$CREATE_EVENTITEM_ERROR_KEY_IS_REPEAT";
    }
}
