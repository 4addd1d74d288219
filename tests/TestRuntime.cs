using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using VALRELIO.Runtime.Biz.Event;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// The test configuration (data/test.config.xml) on a new database with the test tables
    /// (data/schema.sql), and the runtime started from it once for all tests, as the start does, and
    /// stopped when the tests end.
    /// </summary>
    public static class TestRuntime
    {
        private static readonly Lazy<VALRELIOConfiguration> _config = new Lazy<VALRELIOConfiguration>(() =>
        {
            var config = new VALRELIOConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "test.config.xml"));
            foreach (var dataSource in config.DataSources)
            {
                File.Delete(dataSource.FileName);
                File.Delete(dataSource.FileName + "-wal");
                File.Delete(dataSource.FileName + "-shm");
            }
            VALRELIODbProviderFactory.CreateMissingDatabases(config);
            var runtime = new RuntimeListenerManager(config);
            runtime.Start();
            // The scheduler's threads stop before the test domain is unloaded.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => runtime.Stop();
            Execute(File.ReadAllText(config.ResolvePath("schema.sql")));
            return config;
        });

        public static VALRELIOConfiguration Config
        {
            get { return _config.Value; }
        }

        public static int Execute(string gsql)
        {
            using (var command = ConnectionHelper.CreateCommand("default", gsql))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string gsql)
        {
            using (var command = ConnectionHelper.CreateCommand("default", gsql))
            {
                return command.ExecuteScalar();
            }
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

    [Business("VALRELIO.Runtime.Tests.Order")]
    public class Order : SimpleEntity
    {
        public Order() : base(typeof(Order).FullName) { }
    }

    public class Customer : SimpleEntity
    {
        public Customer() : base(typeof(Customer).FullName) { }
    }
}
