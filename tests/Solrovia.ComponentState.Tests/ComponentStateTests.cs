/*
 * xUnit tests of ComponentStateDefaultManager, the in-process subscription client and
 * ComponentStateTools. The assembly turns off test parallelization because a manager sets
 * process-wide statics such as SolroviaLogger.LiveLogger, as the fourth test checks. The
 * subscription tests rely on one-second intervals and fixed sleeps, so each takes a few seconds to
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solrovia.ComponentState;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solrovia.ComponentState.Tests
{
    public class ComponentStateTests
    {
        [Fact]
        public void GetStateRendersStandardAndExtendedState()
        {
            using (var manager = new ComponentStateDefaultManager())
            {
                var standard = manager.GetState(ComponentStateItem.Mode.Standard, null, null);
                // Standard mode yields a root with no sub items; Extended adds the system state
                // checked next.
                Assert.Empty(standard.SubItems);

                var extended = manager.GetState(ComponentStateItem.Mode.Extended, null, null);
                var system = extended.FindSubItem<SystemStateInfo>();
                Assert.NotEqual(0UL, system.MemoryStatusInfo.TotalPhys);
                Assert.NotEqual(0UL, system.MemoryStatusInfo.AvailPhys);

                var lines = new List<string>();
                extended.ToStrings(lines, 0);
                Assert.StartsWith("ComponentStateRoot", lines[0]);
                // Each level down adds two spaces: the root is at level 0, System is at level 1,
                // and the "Total physical" line, with six spaces, is at level 3.
                Assert.Equal("  System", lines[1]);
                Assert.Contains(lines, l => l.StartsWith("      Total physical"));
            }
        }

        [Fact]
        public void LocalSubscriptionStopsWhenCallbackReturnsFalse()
        {
            using (var manager = new ComponentStateDefaultManager())
            {
                var states = new List<ComponentStateItem>();
                var client = new ComponentStateManagementClientLocal(manager, (publisher, mode, state) =>
                {
                    lock (states) states.Add(state);
                    // True for the first state and false for the second, so the subscription
                    // should stop at exactly two states.
                    return states.Count < 2;
                });
                client.Subscribe(new BaseLogicalAddress("Subscriber"), ComponentStateItem.Mode.Extended, null, 1, null);
                // Leaves room for more than two one-second intervals, so a third state would
                // arrive had the subscription gone on.
                Thread.Sleep(2600);

                Assert.Equal(2, states.Count);
                Assert.NotNull(states[1].FindSubItem<SystemStateInfo>());
            }
        }

        [Fact]
        public void LocalSubscriptionStopsWhenCallbackThrows()
        {
            using (var manager = new ComponentStateDefaultManager())
            {
                var calls = 0;
                var client = new ComponentStateManagementClientLocal(manager, (publisher, mode, state) =>
                {
                    Interlocked.Increment(ref calls);
                    // A callback that throws is treated as a failed subscriber. The 1.6 s sleep
                    // leaves room for a second call at one-second intervals, so a count of one
                    // shows the subscription ended.
                    throw new InvalidOperationException("subscriber gone");
                });
                client.Subscribe(new BaseLogicalAddress("Subscriber"), ComponentStateItem.Mode.Standard, null, 1, null);
                Thread.Sleep(1600);

                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ManagerWithoutWcfSectionRegistersItselfForLiveLogging()
        {
            using (var manager = new ComponentStateDefaultManager())
            {
                // With no wcf section, the manager sets itself as both the logger's live logger
                // and the publisher's level manager.
                Assert.Same(manager, SolroviaLogger.LiveLogger);
                Assert.Same(manager, LiveLogPublisher.LiveLogLevelManager);
            }
        }

        [Fact]
        public void TimeDeltaIsTheOffsetFromTheCallsMidpoint()
        {
            var component = new BaseLogicalAddress("Clock");
            // The component's clock runs 5 s ahead, so the delta, in milliseconds, should be about
            // 5000; the range allows for the time the call takes.
            var delta = ComponentStateTools.GetComponentTimeDelta(() => DateTime.UtcNow.AddSeconds(5), component);
            Assert.InRange(delta, 4900, 5100);

            // An exception from the time call propagates unchanged rather than turning into a
            // delta.
            Assert.Throws<TimeoutException>(() =>
                ComponentStateTools.GetComponentTimeDelta(() => { throw new TimeoutException(); }, component));
        }
    }
}
