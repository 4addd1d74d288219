/*
 * Wraps calls to count invocations and failures and add up elapsed time, using Interlocked so
 * several threads can share one instance.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace VALRELIO.Runtime.Diagnostics
{
    /// <summary>
    /// 方法调用的计数：调用次数、失败次数和累计用时。
    /// </summary>
    public class MethodCallPerformanceCounters
    {
        private long _calls;
        private long _failures;
        private long _elapsedTicks;

        public MethodCallPerformanceCounters(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }

        public long Calls { get { return Interlocked.Read(ref _calls); } }

        public long Failures { get { return Interlocked.Read(ref _failures); } }

        public TimeSpan Elapsed { get { return TimeSpan.FromTicks(Interlocked.Read(ref _elapsedTicks)); } }

        public T InvokeAndModifyPerformanceCount<T>(Func<T> call)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Counted before the call, so calls still running are included.
            Interlocked.Increment(ref _calls);
            try
            {
                return call();
            }
            catch
            {
                Interlocked.Increment(ref _failures);
                // throw; rethrows the original exception with its stack.
                throw;
            }
            finally
            {
                // Elapsed time is added for failed calls as well as successful ones.
                Interlocked.Add(ref _elapsedTicks, watch.Elapsed.Ticks);
            }
        }
    }
}
