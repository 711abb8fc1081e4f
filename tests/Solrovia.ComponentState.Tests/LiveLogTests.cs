/*
 * Tests the in-process live-log path. A local live-log management client records one subscriber's
 * level for the "TestComponent" service, and messages written through the static logger reach the
 * receive callback only while they are at or above the effective level. Each test creates a
 * default state manager alongside the client. Dispose calls LiveLogPublisher.RemoveAll so that no
 * subscription carries over into the next test.
 */
using System;
using System.Collections.Generic;
using log4net.Core;
using Solrovia.ComponentState;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Xunit;

namespace Solrovia.ComponentState.Tests
{
    public class LiveLogTests : IDisposable
    {
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(typeof(LiveLogTests));
        private readonly BaseLogicalAddress service = new BaseLogicalAddress("TestComponent");
        private readonly List<string> received = new List<string>();

        public void Dispose()
        {
            LiveLogPublisher.RemoveAll();
        }

        /// <summary>
        /// Formats each delivered message as "address LEVEL message", the exact shape the
        /// assertions compare against. The lock guards the list shared with the test body.
        /// </summary>
        private void receive(BaseLogicalAddress component, DateTime timeStamp, Level level, string message)
        {
            lock (received) received.Add(component + " " + level + " " + message);
        }

        [Fact]
        public void SetLevelPassesMessagesAtOrAboveItUntilOff()
        {
            using (var manager = new ComponentStateDefaultManager())
            using (var client = new ComponentLiveLogManagementClientLocal(receive))
            {
                var subscriber = new BaseLogicalAddress("Subscriber");
                // From here on, only Warn and above is delivered, so the Info line that follows is
                // dropped.
                client.SetLevel(subscriber, service, Level.Warn);
                log.InfoFormat("below {0}", "Warn");
                log.Warn("at Warn");
                log.Error("above Warn", new InvalidOperationException("boom"));

                // Off ends this subscriber's subscription, so the Error logged next is not
                // delivered.
                client.SetLevel(subscriber, service, Level.Off);
                log.Error("after Off");

                // Two entries: the Info message and the message logged after Off are both missing.
                Assert.Equal(2, received.Count);
                Assert.Equal("TestComponent WARN at Warn", received[0]);
                // StartsWith rather than Equal, because the text also carries the exception, and
                // the next check shows its message "boom" is part of it.
                Assert.StartsWith("TestComponent ERROR above Warn", received[1]);
                Assert.Contains("boom", received[1]);
            }
        }

        [Fact]
        public void LiveLevelFollowsTheMostVerboseSubscriber()
        {
            using (var manager = new ComponentStateDefaultManager())
            using (var client = new ComponentLiveLogManagementClientLocal(receive))
            {
                var first = new BaseLogicalAddress("First");
                // First wants Error and Second wants Warn, so the live level becomes Warn, the
                // more verbose of the two.
                client.SetLevel(first, service, Level.Error);
                client.SetLevel(new BaseLogicalAddress("Second"), service, Level.Warn);
                log.Warn("to second");
                // With Second off, the live level drops back to First's Error. "to nobody" at Warn
                // is then dropped, and "to first" at Error still arrives.
                client.SetLevel(new BaseLogicalAddress("Second"), service, Level.Off);
                log.Warn("to nobody");
                log.Error("to first");

                Assert.Equal(new[] { "TestComponent WARN to second", "TestComponent ERROR to first" }, received);
            }
        }
    }
}
