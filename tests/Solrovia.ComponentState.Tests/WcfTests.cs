/*
 * Exercises the WCF transport. A state management server on a local port answers GetState and
 * pushes updates to a subscribed client. A live-log server forwards log messages to a remote
 * client at or above the subscribed level. A manager started in a separate AppDomain with its own
 * configuration file starts both servers at the port given there. Each test uses its own fixed
 * port from 18801 to 18803, and because delivery is asynchronous the tests poll with waitFor
 * before asserting. Dispose clears all live-log publishers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using log4net.Core;
using Solrovia.ComponentState;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Solrovia.Serialization;
using Solrovia.WcfLib;
using Xunit;

namespace Solrovia.ComponentState.Tests
{
    public class WcfTests : IDisposable
    {
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(typeof(WcfTests));

        public void Dispose()
        {
            LiveLogPublisher.RemoveAll();
        }

        /// <summary>
        /// Records the last level passed to SetLevel, after the base call has applied it. Tests
        /// poll this field to know a remote SetLevel has reached the manager before they log.
        /// </summary>
        private class LevelRecordingManager : ComponentStateDefaultManager
        {
            public Level Level = Level.Off;

            public override void SetLevel(BaseLogicalAddress service, Level level)
            {
                base.SetLevel(service, level);
                Level = level;
            }
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms sleeps, about ten seconds in all. It returns a final
        /// check of the condition so the caller can assert on it.
        /// </summary>
        private static bool waitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// Opens a duplex client whose callback wraps the given manager, asks for the Extended
        /// state, and deserializes the returned bytes with the binary formatter. The proxy is
        /// disposed before returning.
        /// </summary>
        private static ComponentStateItem remoteState(IComponentStateManager manager, int port)
        {
            using (var proxy = new WcfDuplexClient<IWcfComponentStateManagement, IWcfComponentStateManagementCallback>(
                "localhost", port, new ComponentStateManagementClientLocal(manager, null)))
            {
                return SerializationUtil.DeserializeFromByteArrayUsingBinaryFormatter<ComponentStateItem>(
                    proxy.ServerProxy.GetState((int)ComponentStateItem.Mode.Extended, null, null));
            }
        }

        [Fact]
        public void StateServerAnswersGetStateAndSendsUpdates()
        {
            using (var manager = new ComponentStateDefaultManager())
            using (var server = new ComponentStateManagementServer("localhost", 18801, manager))
            {
                var state = remoteState(manager, 18801);
                Assert.Equal("TestComponent", state.ComponentAddress.ToString());
                // The Extended mode answer includes a SystemStateInfo.
                Assert.NotNull(state.FindSubItem<SystemStateInfo>());

                var updates = new List<BaseLogicalAddress>();
                // Updates arrive on another thread, so the callback locks the list while the test
                // polls it. Returning true is the callback's reply to the update.
                using (var client = new ComponentStateManagementClient("localhost", 18801, (publisher, mode, item) =>
                {
                    lock (updates) updates.Add(item.ComponentAddress);
                    return true;
                }))
                {
                    client.Subscribe(new BaseLogicalAddress("Subscriber"), ComponentStateItem.Mode.Standard, null, 1, "parameters");
                    Assert.True(waitFor(() => updates.Count > 0));
                    Assert.Equal("TestComponent", updates[0].ToString());

                    // A binary-formatted StringBuilder is a readable payload but not a state item.
                    // Both the client's Update and the server's Subscribe reject it with
                    // SerializationException.
                    var notAState = SerializationUtil.SerializeToByteArrayUsingBinaryFormatter<object>(new StringBuilder("not a state"));
                    Assert.Throws<SerializationException>(() => client.Update(new BaseLogicalAddress("Server"), 1, notAState));
                    Assert.Throws<SerializationException>(() => server.Subscribe(new BaseLogicalAddress("Subscriber"), 1, null, 1, notAState));
                }
            }
        }

        [Fact]
        public void LiveLogServerSendsMessagesAtOrAboveTheLevelUntilOff()
        {
            var received = new List<string>();
            var subscriber = new BaseLogicalAddress("Subscriber");
            var service = new BaseLogicalAddress("TestComponent");
            using (var manager = new LevelRecordingManager())
            using (var server = new ComponentLiveLogManagementServer("localhost", 18802))
            using (var client = new ComponentLiveLogManagementClient("localhost", 18802, (component, time, level, message) =>
            {
                lock (received) received.Add(level + " " + message);
            }))
            {
                client.SetLevel(subscriber, service, Level.Warn);
                // Waits until the level reaches the manager, otherwise the Warn line could be
                // logged before the subscription takes effect.
                Assert.True(waitFor(() => manager.Level == Level.Warn));
                log.InfoFormat("below {0}", "Warn");
                log.Warn("at Warn");
                Assert.True(waitFor(() => received.Count > 0));

                client.SetLevel(subscriber, service, Level.Off);
                Assert.True(waitFor(() => manager.Level == Level.Off));
                log.Error("after Off");
                // Gives a late Error time to arrive, so the final equality would catch it. The
                // Info line is also absent because it is below Warn.
                Thread.Sleep(500);
                Assert.Equal(new[] { "WARN at Warn" }, received);
            }
        }

        [Fact]
        public void ManagerStartsItsServersAtTheConfiguredPort()
        {
            // Runs in a separate AppDomain that uses wcf.config as its configuration file, so the
            // manager takes its component name and port from there. No server is constructed
            // explicitly, so the manager itself must listen on 18803. Results cross back as
            // strings through SetData and GetData, and the domain is unloaded in finally even if
            // the callback throws.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wcf.config")
            };
            var domain = AppDomain.CreateDomain("WcfSection", null, setup);
            try
            {
                domain.DoCallBack(() =>
                {
                    var received = new List<string>();
                    using (var manager = new LevelRecordingManager())
                    using (var client = new ComponentLiveLogManagementClient("localhost", 18803, (component, time, level, message) =>
                    {
                        lock (received) received.Add(component + " " + level + " " + message);
                    }))
                    {
                        // The address comes from the configuration; the assertion after the
                        // callback expects "WcfComponent".
                        AppDomain.CurrentDomain.SetData("component", remoteState(manager, 18803).ComponentAddress.ToString());
                        client.SetLevel(new BaseLogicalAddress("Subscriber"), new BaseLogicalAddress("WcfComponent"), Level.Warn);
                        waitFor(() => manager.Level == Level.Warn);
                        log.Warn("at Warn");
                        waitFor(() => received.Count > 0);
                        // Inside the domain the waitFor results are not asserted; the joined text
                        // is checked against the expected single message once the callback
                        // returns.
                        lock (received) AppDomain.CurrentDomain.SetData("received", string.Join("|", received));
                    }
                });
                Assert.Equal("WcfComponent", domain.GetData("component"));
                Assert.Equal("WcfComponent WARN at Warn", domain.GetData("received"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
