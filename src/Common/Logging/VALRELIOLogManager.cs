/*
 * Hands out loggers that write lines to standard error, each tagged with a type's full name and a
 * kind such as SYSTEM, TRACE, EXCEPTION, BEGIN#n or END#n. A line is written only when its level
 * is at or above the shared Level. Every logger reads that static Level at write time, so changing
 * Level also affects loggers that already exist. All writes go through one lock, so lines from
 * different threads do not interleave. Begin and End trace calls are paired by a tracking id, and
 * the End line reports the elapsed milliseconds.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志管理：按类型取得日志对象，把级别不低于 Level 的日志写到标准错误。
    /// </summary>
    public static class VALRELIOLogManager
    {
        private static readonly object _writeLock = new object();

        /// <summary>
        /// 写出日志的最低级别，由配置文件设定。
        /// </summary>
        public static LogLevel Level { get; set; } = LogLevel.Info;

        public static IGTPLog GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static IGTPLog GetLogger(Type type)
        {
            // Each call creates a new Logger that holds only the name, so there is no cache to
            // keep in step.
            return new Logger(type.FullName);
        }

        internal static void Write(LogLevel level, string name, string kind, string message)
        {
            lock (_writeLock)
            {
                // The level is upper-cased and padded to five columns, so "ERROR" and "INFO " line
                // up; it is followed by the kind, the logger name in brackets and the message.
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} {2} [{3}] {4}",
                    DateTime.Now, level.ToString().ToUpperInvariant(), kind, name, message);
            }
        }

        private class Logger : IGTPLog
        {
            /// <summary>
            /// These are static, so all loggers share them. Tracking ids are unique across the
            /// process, and a block begun on one logger can be ended on another.
            /// </summary>
            private static long _lastTrackingId;
            private static readonly ConcurrentDictionary<long, Stopwatch> _blocks = new ConcurrentDictionary<long, Stopwatch>();
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public bool IsEnabled(LogLevel level)
            {
                return level >= Level;
            }

            private void Write(LogLevel level, string kind, string message)
            {
                if (IsEnabled(level))
                {
                    VALRELIOLogManager.Write(level, _name, kind, message);
                }
            }

            private void Write(LogLevel level, string kind, Action<FormatMessageHandler> callback)
            {
                if (IsEnabled(level))
                {
                    string message = null;
                    // The callback is handed a formatter that stores string.Format's result in
                    // message. It runs only when the level is enabled, so arguments for a
                    // suppressed level are never formatted.
                    callback((format, args) => message = string.Format(format, args));
                    VALRELIOLogManager.Write(level, _name, kind, message);
                }
            }

            public void WriteSystemLog(LogLevel level, string message) { Write(level, "SYSTEM", message); }

            public void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback) { Write(level, "SYSTEM", formatMessageCallback); }

            public void WriteTraceLog(LogLevel level, string message) { Write(level, "TRACE", message); }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback) { Write(level, "TRACE", formatMessageCallback); }

            public void WriteExceptionLog(Exception exception, string message)
            {
                Write(LogLevel.Error, "EXCEPTION", message + Environment.NewLine + exception);
            }

            public long BeginWriteTraceLog(LogLevel level, string message)
            {
                // The stopwatch is stored even when the level is disabled, so the matching End
                // call still finds it and removes it.
                long id = Interlocked.Increment(ref _lastTrackingId);
                _blocks[id] = Stopwatch.StartNew();
                Write(level, "BEGIN#" + id, message);
                return id;
            }

            public void EndWriteTraceLog(long trackingId, LogLevel level, string message)
            {
                Stopwatch watch;
                // TryRemove drops the entry, so each id is timed only once. An unknown or
                // already-ended id logs without the suffix; otherwise the suffix reads like " (42
                // ms)".
                string elapsed = _blocks.TryRemove(trackingId, out watch) ? " (" + watch.ElapsedMilliseconds + " ms)" : "";
                Write(level, "END#" + trackingId, message + elapsed);
            }
        }
    }
}
