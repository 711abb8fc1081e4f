/*
 * Exercises a ComponentStateDefaultManager's state and live-log services, first in-process and
 * then over WCF to the address and port read from the wcf config section. Every stage runs inside
 * the manager's using block, so the manager and its servers stay up until the last remote client
 * is gone. Each stage that expects callbacks waits on a ManualResetEvent with a ten-second bound,
 * so a missing update or message delays the program but does not hang it. Messages logged through
 * the class's SolroviaLogger are what the live-log stages receive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net.Core;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Solrovia.Server.Configuration;

namespace Solrovia.ComponentState.Example
{
    /// <summary>
    /// A component that reports its state and live log in-process and over WCF.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The Info, Warn and Error calls below go through this logger, which hands each message on
        /// to the process's live logger as well as to log4net.
        /// </summary>
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(typeof(Program));

        public static void Main()
        {
            // Subscriptions and level settings are made under this name; BaseLogicalAddress
            // compares by name alone, so any instance with the same name stands for the same
            // subscriber.
            var subscriber = new BaseLogicalAddress("ExampleSubscriber");
            var component = ComponentIdentification.Current.Address();
            var address = WcfSection.Current.Server.Address;
            var port = WcfSection.Current.Server.Port;

            // the manager starts its state and live-log servers at the configured address and port
            using (var manager = new ComponentStateDefaultManager())
            {
                // Standard and Extended render different amounts of state; the tests expect
                // Standard to have no sub items and Extended to carry the system memory figures.
                foreach (var mode in new[] { ComponentStateItem.Mode.Standard, ComponentStateItem.Mode.Extended })
                {
                    Console.WriteLine("GetState " + mode + ":");
                    print(manager.GetState(mode, null, null));
                }

                Console.WriteLine("In-process subscription, every second:");
                var updates = 0;
                var done = new ManualResetEvent(false);
                // Returning true keeps the subscription and returning false ends it: updates 1 and
                // 2 return true, and update 3 sets the event and returns false.
                using (var client = new ComponentStateManagementClientLocal(manager, (publisher, mode, item) =>
                {
                    Console.WriteLine("update {0} from {1}: {2} items", ++updates, publisher, item.SubItems.Count);
                    if (updates < 3)
                        return true;
                    done.Set();
                    return false;
                }))
                {
                    // The 1 asks for an update every second, so the three updates take about three
                    // seconds and stay well within the ten-second wait.
                    client.Subscribe(subscriber, ComponentStateItem.Mode.Standard, null, 1, null);
                    done.WaitOne(TimeSpan.FromSeconds(10));
                }

                Console.WriteLine("In-process live log at Warn:");
                using (var client = new ComponentLiveLogManagementClientLocal((service, time, level, message) => Console.WriteLine("live log {0} {1}: {2}", service, level, message)))
                {
                    // At Warn, the Info message below is the one expected to be held back, while
                    // the Warn and Error messages are delivered to the callback.
                    client.SetLevel(subscriber, component, Level.Warn);
                    log.InfoFormat("an {0} message, below the level", "Info");
                    log.Warn("a Warn message");
                    log.Error("an Error message");
                    // Setting Off before disposal ends delivery to this subscriber, so later log
                    // calls are not handed to a disposed client.
                    client.SetLevel(subscriber, component, Level.Off);
                }

                Console.WriteLine("Remote state at {0}:{1}:", address, port);
                var remoteUpdate = new ManualResetEvent(false);
                // Returns false after the first update, so the remote subscription ends after one
                // rendering of the state.
                using (var client = new ComponentStateManagementClient(address, port, (publisher, mode, item) =>
                {
                    Console.WriteLine("remote update from {0}:", publisher);
                    print(item);
                    remoteUpdate.Set();
                    return false;
                }))
                {
                    client.Subscribe(subscriber, ComponentStateItem.Mode.Standard, null, 1, null);
                    remoteUpdate.WaitOne(TimeSpan.FromSeconds(10));
                    // let the client send its reply before its channel goes
                    Thread.Sleep(500);
                }

                Console.WriteLine("Remote live log at {0}:{1}:", address, port);
                var remoteMessage = new ManualResetEvent(false);
                using (var client = new ComponentLiveLogManagementClient(address, port, (service, time, level, message) =>
                {
                    Console.WriteLine("remote live log {0} {1}: {2}", service, level, message);
                    remoteMessage.Set();
                }))
                {
                    client.SetLevel(subscriber, component, Level.Warn);
                    // Leaves time between the remote level change and the Warn message, so the
                    // message is logged after the level has been set.
                    Thread.Sleep(500);
                    log.Warn("a Warn message for the remote subscriber");
                    remoteMessage.WaitOne(TimeSpan.FromSeconds(10));
                    client.SetLevel(subscriber, component, Level.Off);
                }
            }
        }

        /// <summary>
        /// Renders the state tree into a list and prints it; level 1 indents the whole tree one
        /// step beneath the heading printed before it.
        /// </summary>
        private static void print(ComponentStateItem item)
        {
            var lines = new List<string>();
            item.ToStrings(lines, 1);
            foreach (var line in lines)
                Console.WriteLine(line);
        }
    }
}
