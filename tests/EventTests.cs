/*
 * Tests for the event engine: subscribers registered from the test configuration by the startup
 * listener, subscribers added in code by instance, list or type name, pattern matching,
 * unsubscribing and form-scoped delivery. Each test uses its own subscription key and metadata
 * name, so its subscribers and events do not mix with those of the other tests. Publish sends an
 * After event carrying the runtime argument id = 1. A test then reads what each subscriber
 * received through its Received collection, counting it or waiting on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALRELIO.Runtime.Biz.Event;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class EventTests
    {
        public EventTests()
        {
            // Every test here needs the test runtime's configuration, and this assertion fails the
            // test early if it is missing.
            Assert.NotNull(TestRuntime.Config);
        }

        /// <summary>
        /// Sender, method and arguments are fixed, so only metadataName and eventName vary;
        /// subscription patterns of the form Metadata@Event are matched against these two.
        /// </summary>
        private static void Publish(string metadataName, string eventName)
        {
            EventEngine.Publish("sender", eventName, "Method", metadataName, EventType.After, new Dictionary<string, object> { { "id", 1 } });
        }

        [Fact]
        public void StartupListenerRegistersConfiguredSubscribersAndRunsThemSyncAndAsync()
        {
            // The test configuration is expected to register exactly two subscribers under
            // "configured": a synchronous one first and an asynchronous one second.
            var subscribers = EventEngine.GetSubscribes("configured").Cast<RecordingSubscriber>().ToList();
            Assert.Equal(new[] { false, true }, subscribers.Select(s => s.IsAsyn));

            Publish("Test.Configured", "Save");

            var sync = subscribers[0];
            Assert.Equal(1, sync.Received.Count);
            // The synchronous subscriber ran on the publishing thread and already had its event
            // when Publish returned.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, sync.ThreadId);
            Assert.Equal("Save", sync.Received.Take().EventName);
            VALRELIOEventArgs asyncArgs;
            // The asynchronous subscriber gets its event on another thread, so the test waits up
            // to five seconds for it instead of checking at once.
            Assert.True(subscribers[1].Received.TryTake(out asyncArgs, 5000));
            Assert.Equal(1, asyncArgs.RuntimeArgs["id"]);
        }

        [Fact]
        public void RefreshReplacesConfiguredSubscribersAndKeepsOthers()
        {
            EventEngine.Subscribe("coded", "Test.Coded@Save", new RecordingSubscriber());
            // A refresh reads the configuration again: the two configured subscribers are replaced
            // rather than doubled, and the one added in code under "coded" stays.
            new EventStartupListener().OnRefresh(new RuntimeEventArgs(TestRuntime.Config));

            Assert.Equal(2, EventEngine.GetSubscribes("configured").Count);
            Assert.Single(EventEngine.GetSubscribes("coded"));
        }

        [Fact]
        public void NullConfigurationThrows()
        {
            // Starting with no configuration must throw rather than start with no subscribers.
            Assert.Throws<VALRELIOConfigurationException>(() => new EventStartupListener().OnStart(new RuntimeEventArgs(null)));
        }

        [Fact]
        public void SubscribeByListSingleAndTypeNameThenGetSubscribes()
        {
            var first = new RecordingSubscriber();
            var second = new RecordingSubscriber();
            // The three overloads append to one list in call order, so entries 0 and 1 are the
            // instances passed and entry 2 is created from the type name.
            EventEngine.Subscribe("overloads", "Test.Overloads@Save", new List<IEventSubscriber> { first });
            EventEngine.Subscribe("overloads", "Test.Overloads@Save", second);
            EventEngine.Subscribe("overloads", "Test.Overloads@Save", typeof(RecordingSubscriber).AssemblyQualifiedName);

            var subscribers = EventEngine.GetSubscribes("overloads");
            Assert.Equal(3, subscribers.Count);
            Assert.Same(first, subscribers[0]);
            Assert.Same(second, subscribers[1]);

            Publish("Test.Overloads", "Save");
            // Each of the three subscribers, including the one built from its type name, receives
            // exactly the one event.
            Assert.True(subscribers.All(s => ((RecordingSubscriber)s).Received.Count == 1));
        }

        [Fact]
        public void SubscribeByTypeNameThatDoesNotResolveOrIsNoSubscriberThrows()
        {
            // A name that cannot be loaded throws TypeLoadException, and a type that is not a
            // subscriber throws the event exception; neither call leaves a subscription behind.
            Assert.Throws<TypeLoadException>(() => EventEngine.Subscribe("bad", "Test.Bad@Save", "No.Such.Subscriber, Nowhere"));
            Assert.Throws<VALRELIOEventException>(() => EventEngine.Subscribe("bad", "Test.Bad@Save", typeof(EventTests).AssemblyQualifiedName));
            Assert.Empty(EventEngine.GetSubscribes("bad"));
        }

        [Fact]
        public void WildcardPatternMatchesWholeMetadataAndEventName()
        {
            var subscriber = new RecordingSubscriber();
            // Each * must stay inside its part and the pattern must match from the start:
            // Test.WildOrder with BeforeSave matches, Other.Test.WildOrder does not, and AfterSave
            // fails the Before* part.
            EventEngine.Subscribe("wildcard", "Test.Wild*@Before*", subscriber);

            Publish("Test.WildOrder", "BeforeSave");
            Publish("Other.Test.WildOrder", "BeforeSave");
            Publish("Test.WildOrder", "AfterSave");

            Assert.Equal(1, subscriber.Received.Count);
            Assert.Equal("Test.WildOrder", subscriber.Received.Take().MetadataName);
        }

        [Fact]
        public void UnsubscribeStopsDelivery()
        {
            var subscriber = new RecordingSubscriber();
            EventEngine.Subscribe("unsubscribe", "Test.Unsubscribe@Save", subscriber);
            EventEngine.Unsubscribe("unsubscribe");

            Publish("Test.Unsubscribe", "Save");

            Assert.Empty(EventEngine.GetSubscribes("unsubscribe"));
            Assert.Equal(0, subscriber.Received.Count);
        }

        [Fact]
        public void BizFormPatternFiresForItsMasterEntityOnlyWithinTheForm()
        {
            var subscriber = new RecordingSubscriber();
            // The pattern names the form Test.OrderForm, but the events are published for
            // Test.Order, so delivery depends on the request context's BizComponentName.
            EventEngine.Subscribe("form", "Test.OrderForm@Save", subscriber);
            try
            {
                // With no request context, and then with another form set, nothing may be
                // delivered.
                Publish("Test.Order", "Save");
                DataContextManager.CreateNewRequestContext(1, "admin").BizComponentName = "Test.OtherForm";
                Publish("Test.Order", "Save");
                Assert.Equal(0, subscriber.Received.Count);

                DataContextManager.RequestContext.BizComponentName = "Test.OrderForm";
                Publish("Test.Order", "Save");
                Assert.Equal(1, subscriber.Received.Count);
            }
            finally
            {
                // Both contexts are cleared so that later tests do not run inside the request
                // context created here.
                DataContextManager.RequestContext = null;
                DataContextManager.SessionContext = null;
            }
        }
    }
}
