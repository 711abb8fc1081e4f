/*
 * Keeps one timer-driven state feed per subscriber, mode and linked service in a static dictionary
 * guarded by a lock. On every tick a feed calls the manager's GetState and passes the result, the
 * mode and the stored callback channel to the callback delegate. A false return or an exception
 * disposes the feed, and an exception also closes the subscriber's channel. Dispose removes a feed
 * from the dictionary only while it is still the registered instance. That rule lets
 * CreateInstance replace a feed and lets RemoveAll drain the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.ComponentState
{
    public class ComponentStatePublisher : IDisposable
    {
        #region static constructor
        public static void CreateInstance(BaseLogicalAddress subscriber, ComponentStateItem.Mode mode, BaseLogicalAddress linkedService, int frequency, object parameters,
            IComponentStateManager componentStateManager, Func<ComponentStateItem, ComponentStateItem.Mode, IWcfComponentStateManagementCallback, bool> callback, IWcfComponentStateManagementCallback wcfCallback)
        {
            lock (sync)
            {
                ComponentStatePublisher publisher;
                var key = Tuple.Create(subscriber, mode, linkedService);
                // An existing feed for the same key is disposed before its replacement is created.
                // Monitor locks are reentrant, so that Dispose can take sync again while it is
                // held here.
                if (publishers.TryGetValue(key, out publisher))
                {
                    log.InfoFormat("{0}:{1}:{2}:{3} - replacing instance", subscriber, linkedService, mode, parameters);
                    publisher.Dispose();
                }

                var newPublisher = new ComponentStatePublisher(subscriber, mode, linkedService, frequency, parameters, componentStateManager, callback, wcfCallback);
                publishers[key] = newPublisher;
            }
        }
        public static void RemoveAll()
        {
            lock (sync)
            {
                // Terminates because each Dispose removes its own entry, so the dictionary shrinks
                // by one on every pass.
                while (publishers.Any())
                    publishers.First().Value.Dispose();
            }
        }
        #endregion

        #region constructor
        private ComponentStatePublisher(BaseLogicalAddress subscriber, ComponentStateItem.Mode mode, BaseLogicalAddress linkedService, int frequency, object parameters,
            IComponentStateManager componentStateManager, Func<ComponentStateItem, ComponentStateItem.Mode, IWcfComponentStateManagementCallback, bool> callback,
            IWcfComponentStateManagementCallback wcfCallback)
        {
            this.subscriber = subscriber;
            this.mode = mode;
            this.linkedService = linkedService;
            this.parameters = parameters;
            this.componentStateManager = componentStateManager;
            this.callback = callback;
            this.wcfCallback = wcfCallback;

            // A due time of 0 runs the first tick at once on a thread-pool thread, then every
            // frequency seconds; for example, frequency 5 gives a period of 5000 ms, and frequency
            // 0 gives a single tick. If that first tick ends the feed, Dispose waits on sync until
            // CreateInstance has stored the new entry, then removes it.
            this.timer = new System.Threading.Timer(timerCallback, null, 0, frequency * 1000);
        }
        #endregion

        #region private methods
        private void timerCallback(object state)
        {
            bool keepGoing = false;
            try
            {
                var item = this.componentStateManager.GetState(this.mode, this.linkedService, this.parameters);
                // The callback's bool is the subscriber's answer: true keeps the timer running,
                // and false ends the feed.
                if (this.callback(item, this.mode, this.wcfCallback))
                    keepGoing = true;
                else
                    log.InfoFormat("{0}:{1} - stopped by subscriber", this.subscriber, this.mode);
            }
            catch (Exception e)
            {
                // if anything goes wrong - like the subscriber has died - then stop the timmer
                log.Error(string.Format("{0}:{1} - failed to produce/send state; stopping publishing", this.subscriber, this.mode), e);
                // CloseChannel runs on a separate task, so this tick goes on to Dispose without
                // waiting for the channel call.
                System.Threading.Tasks.Task.Run(() => wcfCallback.CloseChannel());
            }
            if (!keepGoing)
                Dispose();
        }
        private void killTimer()
        {
            // Clearing the field makes repeated Dispose calls a no-op for the timer.
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }
        #endregion

        #region interface methods IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region abstract base class
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            lock (sync)
            {
                // The timer is stopped and the entry removed under one lock, relative to
                // CreateInstance and RemoveAll. Removal uses the key-value pair overload, which
                // removes the entry only when the stored value is this instance.
                killTimer();
                // a replaced publisher leaves its successor registered
                publishers.Remove(new KeyValuePair<Tuple<BaseLogicalAddress, ComponentStateItem.Mode, BaseLogicalAddress>, ComponentStatePublisher>(Tuple.Create(this.subscriber, this.mode, this.linkedService), this));
            }
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentStatePublisher()
        {
            // Dispose(false) returns at once, so finalization releases nothing. A feed that is
            // still registered stays reachable from the static dictionary and is not finalized.
            this.Dispose(false);
            DebuggingAsserter<ComponentStatePublisher>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        private readonly BaseLogicalAddress subscriber;
        private readonly ComponentStateItem.Mode mode;
        private readonly BaseLogicalAddress linkedService;
        private readonly object parameters;
        private readonly IComponentStateManager componentStateManager;
        private readonly Func<ComponentStateItem, ComponentStateItem.Mode, IWcfComponentStateManagementCallback, bool> callback;
        private readonly IWcfComponentStateManagementCallback wcfCallback;
        /// <summary>
        /// Not readonly because killTimer clears it.
        /// </summary>
        private System.Threading.Timer timer;
        #endregion

        #region private static fields
        /// <summary>
        /// Static registry shared by every server and local client in the process; all access goes
        /// through sync.
        /// </summary>
        private static readonly IDictionary<Tuple<BaseLogicalAddress, ComponentStateItem.Mode, BaseLogicalAddress>, ComponentStatePublisher> publishers = new Dictionary<Tuple<BaseLogicalAddress, ComponentStateItem.Mode, BaseLogicalAddress>, ComponentStatePublisher>();
        private static readonly object sync = new object();
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
