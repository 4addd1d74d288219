/*
 * Holds string keys for schedule query parameters. Each value is spelled like its constant name,
 * so a mistyped key becomes a compile error.
 */
namespace VALRELIO.Runtime.Schedule
{
    public static class QueryParameters
    {
        public const string TaskStatus = "TaskStatus";
        public const string TaskName = "TaskName";
        public const string IsParallel = "IsParallel";
        public const string NextFireTimeStart = "NextFireTimeStart";
        public const string NextFireTimeEnd = "NextFireTimeEnd";
        public const string TaskTemplateName = "TaskTemplateName";
        public const string IsSystem = "IsSystem";
    }
}
