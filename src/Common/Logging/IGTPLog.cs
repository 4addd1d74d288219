/*
 * Logging contract with system, trace and exception channels, where IsEnabled lets callers check a
 * level first. BeginWriteTraceLog and EndWriteTraceLog form a pair linked by the returned tracking
 * id.
 */
using System;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志接口。带回调的重载只在级别开启时才生成消息。
    /// </summary>
    public interface IGTPLog
    {
        /// <summary>
        /// Callers can check this before building a costly message for the plain-string overloads.
        /// </summary>
        bool IsEnabled(LogLevel level);

        void WriteSystemLog(LogLevel level, string message);

        void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteTraceLog(LogLevel level, string message);

        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteExceptionLog(Exception exception, string message);

        /// <summary>
        /// 开始一个跟踪块，返回其编号，交给 EndWriteTraceLog 结束。
        /// </summary>
        long BeginWriteTraceLog(LogLevel level, string message);

        /// <summary>
        /// 结束一个跟踪块，写出其用时。
        /// </summary>
        void EndWriteTraceLog(long trackingId, LogLevel level, string message);
    }
}
