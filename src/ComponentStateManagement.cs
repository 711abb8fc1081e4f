/*
 * Lets a subscriber receive periodic snapshots of a component's state, either over WCF or inside
 * the same process, and hands each snapshot to a delegate. On the wire the mode travels as an int,
 * and the parameters and the state travel as bytes produced by SerializationUtil. The server and
 * the local client each register a ComponentStatePublisher whose timer calls GetState on an
 * IComponentStateManager. Each result is pushed through a private update method to an Update
 * callback. The bool that Update returns comes from the subscriber's delegate and decides whether
 * the publisher keeps running.
 */
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Solrovia.Serialization;
using Solrovia.WcfLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Solrovia.ComponentState
{
    /// <summary>
    /// Remote subscriber: sends Subscribe through a duplex channel and receives state pushes on
    /// Update; it creates no publisher itself.
    /// </summary>
    public class ComponentStateManagementClient : IWcfComponentStateManagementCallback, IDisposable
    {
        #region event
        public event EventHandler ChannelClosed;
        public event EventHandler ChannelFaulty;
        #endregion

        #region constructor
        public ComponentStateManagementClient(string hostName, int serverPort, Func<BaseLogicalAddress, ComponentStateItem.Mode, ComponentStateItem, bool> callback)
        {
            this.callback = callback;
            this.wcfClient = new WcfDuplexClient<IWcfComponentStateManagement, IWcfComponentStateManagementCallback>(hostName, serverPort, this);
            this.wcfClient.ChannelFaulty += this.wcfClientChannelFaulty;

        }
        #endregion

        #region interface methods IWcfComponentStateManagement
        /// <summary>
        /// Parameters are serialized here because the WCF contract takes them as bytes, and the
        /// mode flags travel as their int value.
        /// </summary>
        public void Subscribe(BaseLogicalAddress subscriber, ComponentStateItem.Mode mode, BaseLogicalAddress linkedService, int frequency, object parameters)
        {
            byte[] parametersAsByteArray = SerializationUtil.SerializeToByteArrayUsingBinaryFormatter<object>(parameters);
            this.wcfClient.ServerProxy.Subscribe(subscriber, (int)mode, linkedService, frequency, parametersAsByteArray);
        }
        #endregion

        #region interface methods IWcfComponentStateManagementCallback
        /// <summary>
        /// Returning false tells the publisher on the other side to stop, because its timer
        /// callback disposes the feed when this value is false.
        /// </summary>
        public bool Update(BaseLogicalAddress publisher, int mode, byte[] stateItemAsByteArray)
        {
            var state = SerializationUtil.DeserializeFromByteArrayUsingBinaryFormatter<ComponentStateItem>(stateItemAsByteArray);
            return this.callback(publisher, (ComponentStateItem.Mode)mode, state);
        }

        /// <summary>
        /// The publisher calls CloseChannel on its callback after a failed tick; here that call
        /// surfaces as the ChannelClosed event.
        /// </summary>
        public void CloseChannel()
        {
            onChannelClosed();
        }
        #endregion

        #region event handlers
        private void wcfClientChannelFaulty(object sender, EventArgs e)
        {
            onChannelFaulty();
        }
        #endregion

        #region private methods
        private void onChannelClosed()
        {
            if (this.ChannelClosed != null)
                ChannelClosed(this, EventArgs.Empty);
        }
        private void onChannelFaulty()
        {
            if (this.ChannelFaulty != null)
                ChannelFaulty(this, EventArgs.Empty);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the WCF client; the finalizer path leaves it alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (this.wcfClient != null) this.wcfClient.Dispose();
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentStateManagementClient()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentStateManagementClient>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Func<BaseLogicalAddress, ComponentStateItem.Mode, ComponentStateItem, bool> callback;
        private readonly WcfClient<IWcfComponentStateManagement> wcfClient;
        #endregion
    }

    /// <summary>
    /// In-process subscriber: creates the publisher directly and passes itself as the callback
    /// target, so no WCF host or channel is involved.
    /// </summary>
    public class ComponentStateManagementClientLocal : IWcfComponentStateManagementCallback, IDisposable
    {
        #region constructor
        public ComponentStateManagementClientLocal(IComponentStateManager componentStateManager, Func<BaseLogicalAddress, ComponentStateItem.Mode, ComponentStateItem, bool> callback)
        {
            this.componentStateManager = componentStateManager;
            this.callback = callback;
        }
        #endregion

        #region interface methods IWcfComponentStateManagement
        /// <summary>
        /// Publishers are keyed by subscriber, mode and linked service. Subscribing again with the
        /// same three values replaces the earlier feed, so only the new frequency and parameters
        /// apply.
        /// </summary>
        public void Subscribe(BaseLogicalAddress subscriber, ComponentStateItem.Mode mode, BaseLogicalAddress linkedService, int frequency, object parameters)
        {
            // the publisher will invoke update which will route to the callback provided for us
            ComponentStatePublisher.CreateInstance(subscriber, mode, linkedService, frequency, parameters, this.componentStateManager, update, this);
        }
        #endregion

        #region interface methods IWcfComponentStateManagementCallback
        /// <summary>
        /// Reached through the private update below, which has just serialized the state. The
        /// delegate therefore receives it in the same deserialized form a remote subscriber would.
        /// </summary>
        public bool Update(BaseLogicalAddress publisher, int mode, byte[] stateItemAsByteArray)
        {
            var state = SerializationUtil.DeserializeFromByteArrayUsingBinaryFormatter<ComponentStateItem>(stateItemAsByteArray);
            return this.callback(publisher, (ComponentStateItem.Mode)mode, state);
        }

        /// <summary>
        /// Empty: the publisher calls this after a failed tick, and with no channel there is
        /// nothing to close.
        /// </summary>
        public void CloseChannel()
        {
        }
        #endregion

        #region interface methods IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing to release here. The publisher created by Subscribe keeps running until the
        /// delegate returns false, a tick fails, the feed is replaced, or
        /// ComponentStatePublisher.RemoveAll runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentStateManagementClientLocal()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentStateManagementClientLocal>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private methods
        // call back into service here - we have the "right" instance to do this here (as Ws's usually don't)
        private bool update(ComponentStateItem componentStateItem, ComponentStateItem.Mode mode, IWcfComponentStateManagementCallback wcfCallback)
        {
            // The publisher address sent along is this component's own, not the subscriber's.
            // Because wcfCallback is this instance, the call goes straight to the Update above.
            var stateItemAsByteArray = SerializationUtil.SerializeToByteArrayUsingBinaryFormatter<ComponentStateItem>(componentStateItem);
            return wcfCallback.Update(Server.Configuration.ComponentIdentification.Current.Address(), (int)mode, stateItemAsByteArray);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IComponentStateManager componentStateManager;
        private readonly Func<BaseLogicalAddress, ComponentStateItem.Mode, ComponentStateItem, bool> callback;
        #endregion
    }

    [System.ServiceModel.ServiceBehavior(
        // one instance of this class processes all messages on all threads
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        // one thread is allowed to run inside the instance at a time: this means that all the method within this class are thread safe
        // BUT there are callbacks out of the server (Update) which could for example can call back into GetState....
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class ComponentStateManagementServer : IWcfComponentStateManagement, IDisposable
    {
        #region constructor
        /// <summary>
        /// The host delivers calls to this instance, and both GetState and Subscribe get the state
        /// itself from the given manager.
        /// </summary>
        public ComponentStateManagementServer(string hostName, int serverPort, IComponentStateManager componentStateManager)
        {
            this.wcfHost = new WcfHost<IWcfComponentStateManagement>(hostName, serverPort, this, false, false);
            this.componentStateManager = componentStateManager;
        }
        #endregion


        #region interface methods IWcfComponentStateManagement
        /// <summary>
        /// The int mode is cast straight to the flags enum; for example, 3 asks for Standard |
        /// Extended. The manager's result is serialized as it is returned.
        /// </summary>
        public byte[] GetState(int mode, BaseLogicalAddress linkedService, object parameters)
        {
            var componentState = this.componentStateManager.GetState((ComponentStateItem.Mode)mode, linkedService, parameters);
            return SerializationUtil.SerializeToByteArrayUsingBinaryFormatter(componentState);
        }
        /// <summary>
        /// Captures the callback channel of the current WCF operation in the publisher, so later
        /// timer ticks can push state to this caller after the call has returned.
        /// </summary>
        public void Subscribe(BaseLogicalAddress subscriber, int mode, BaseLogicalAddress linkedService, int frequency, byte[] parametersAsByteArray)
        {
            var parameters = SerializationUtil.DeserializeFromByteArrayUsingBinaryFormatter<object>(parametersAsByteArray);

            // create an instance that will call us back here
            ComponentStatePublisher.CreateInstance(subscriber, (ComponentStateItem.Mode)mode, linkedService,
                frequency, parameters, this.componentStateManager, update,
                System.ServiceModel.OperationContext.Current.GetCallbackChannel<IWcfComponentStateManagementCallback>());
        }
        #endregion

        #region private methods
        /// <summary>
        /// Runs on the publisher's timer thread, outside any WCF operation, so it uses the captured
        /// channel rather than the operation context.
        /// </summary>
        private bool update(ComponentStateItem componentStateItem, ComponentStateItem.Mode mode, IWcfComponentStateManagementCallback wcfCallback)
        {
            var stateItemAsByteArray = SerializationUtil.SerializeToByteArrayUsingBinaryFormatter<ComponentStateItem>(componentStateItem);
            return wcfCallback.Update(Server.Configuration.ComponentIdentification.Current.Address(), (int)mode, stateItemAsByteArray);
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
        /// <summary>
        /// Disposes the host, then stops and removes every registered publisher, including any
        /// created through ComponentStateManagementClientLocal, because the registry is static.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (this.wcfHost != null) this.wcfHost.Dispose();
            ComponentStatePublisher.RemoveAll();
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentStateManagementServer()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentStateManagementServer>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IWcfHost wcfHost;
        private readonly IComponentStateManager componentStateManager;
        #endregion
    }
}
