namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志级别。Info 与 Information、Warn 与 Warning 是同一级别。
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Information = Info,
        Warn = 2,
        Warning = Warn,
        Error = 3,
        Fatal = 4
    }

    /// <summary>
    /// 格式化日志消息，参数同 string.Format。
    /// </summary>
    public delegate string FormatMessageHandler(string format, params object[] args);
}
