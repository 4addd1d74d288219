using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using VALRELIO.Runtime.Biz.Event;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// The test configuration (data/test.config.xml), made current once for all tests.
    /// </summary>
    public static class TestRuntime
    {
        private static readonly Lazy<VALRELIOConfiguration> _config = new Lazy<VALRELIOConfiguration>(() =>
        {
            var config = new VALRELIOConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "test.config.xml"));
            VALRELIOConfigurationManager.VALRELIOConfiguration = config;
            return config;
        });

        public static VALRELIOConfiguration Config
        {
            get { return _config.Value; }
        }
    }

    /// <summary>
    /// Records each event it receives and the thread it ran on.
    /// </summary>
    public class RecordingSubscriber : AbstractEventSubscriber
    {
        public readonly BlockingCollection<VALRELIOEventArgs> Received = new BlockingCollection<VALRELIOEventArgs>();
        public int ThreadId;

        public override void DoEvent(VALRELIOEventArgs args)
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            Received.Add(args);
        }
    }
}
