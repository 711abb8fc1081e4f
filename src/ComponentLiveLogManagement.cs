/*
 * Lets a subscriber set the live log level of a service and receive that service's log messages,
 * either over WCF or inside the same process. The remote client forwards SetLevel through a duplex
 * channel and registers itself as the callback object. The server receives that call; for any
 * level other than Off it registers a LiveLogPublisher that logs back through the caller's
 * callback channel, and for Off it destroys it. The local client skips WCF and hands itself to
 * LiveLogPublisher directly. In every case, incoming messages reach Log, which passes them to the
 * delegate given at construction.
 */
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Solrovia.WcfLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Solrovia.ComponentState
{
    /// <summary>
    /// Remote side of the live log link: outgoing calls go through the duplex client's server
    /// proxy, and the callbacks Log and CloseChannel arrive on this instance.
    /// </summary>
    public class ComponentLiveLogManagementClient : IWcfComponentLiveLogger, IDisposable, IWcfComponentLiveLoggerCallback
    {
        #region event
        public event EventHandler ChannelClosed;
        public event EventHandler ChannelFaulty;
        #endregion

        #region constructor
        public ComponentLiveLogManagementClient(string hostName, int serverPort, Action<BaseLogicalAddress, DateTime, log4net.Core.Level, string> callback)
        {
            this.callback = callback;
            // Passing this as the callback object is what routes the server's Log and CloseChannel
            // calls back into this instance.
            this.wcfClient = new WcfDuplexClient<IWcfComponentLiveLogger, IWcfComponentLiveLoggerCallback>(hostName, serverPort, this);
            this.wcfClient.ChannelFaulty += this.wcfClientChannelFaulty;

        }
        #endregion

        #region interface methods IWcfComponentLiveLogger
        /// <summary>
        /// Only forwards the call; the publisher is created or destroyed on the server, and a level
        /// of Off stops the feed there.
        /// </summary>
        public void SetLevel(BaseLogicalAddress subscriber, BaseLogicalAddress service, log4net.Core.Level level)
        {
            this.wcfClient.ServerProxy.SetLevel(subscriber, service, level);
        }
        #endregion

        #region interface methods IWcfComponentLiveLoggerCallback
        /// <summary>
        /// Reached through the callback channel and surfaced to local listeners as the
        /// ChannelClosed event.
        /// </summary>
        public void CloseChannel()
        {
            onChannelClosed();
        }
        public void Log(BaseLogicalAddress component, DateTime timeStamp, log4net.Core.Level level, string message)
        {
            this.callback(component, timeStamp, level, message);
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Re-raises the duplex client's fault with this instance as sender.
        /// </summary>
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
        /// Only the explicit Dispose path releases the WCF client; from the finalizer (disposing
        /// false) nothing is touched.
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
        ~ComponentLiveLogManagementClient()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentLiveLogManagementClient>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Action<BaseLogicalAddress, DateTime, log4net.Core.Level, string> callback;
        private readonly WcfClient<IWcfComponentLiveLogger> wcfClient; 
        #endregion
    }

    /// <summary>
    /// In-process variant: there is no channel, so this instance is itself the callback handed to
    /// LiveLogPublisher, and CloseChannel does nothing.
    /// </summary>
    public class ComponentLiveLogManagementClientLocal : IWcfComponentLiveLogger, IDisposable, IWcfComponentLiveLoggerCallback
    {
        #region constructor
        public ComponentLiveLogManagementClientLocal(Action<BaseLogicalAddress, DateTime, log4net.Core.Level, string> callback)
        {
            this.callback = callback;
        }
        #endregion

        #region interface methods IWcfComponentLiveLogger
        /// <summary>
        /// Uses the same level rule as the server: Off destroys the publisher for this subscriber
        /// and service pair, and any other level creates one. Exceptions are logged and swallowed,
        /// so the caller learns of a failed registration only through the log entry.
        /// </summary>
        public void SetLevel(BaseLogicalAddress subscriber, BaseLogicalAddress service, log4net.Core.Level level)
        {
            try
            {
                if (level != log4net.Core.Level.Off)
                {
                    LiveLogPublisher.CreateInstance(subscriber, service, level, this);
                }
                else
                {
                    LiveLogPublisher.DestroyInstance(subscriber, service);
                }
            }
            catch (Exception e)
            {
                log.Error("Error in SetLevel", e);
            }
        }
        #endregion

        #region interface methods IWcfComponentLiveLoggerCallback
        public void CloseChannel()
        {
        }
        /// <summary>
        /// The delegate is invoked without a null check, so the constructor must receive a non-null
        /// callback.
        /// </summary>
        public void Log(BaseLogicalAddress component, DateTime timeStamp, log4net.Core.Level level, string message)
        {
            this.callback(component, timeStamp, level, message);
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
        /// Destroys the publisher registered under the current component's address, used as both
        /// subscriber and service.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            var localAddress = Server.Configuration.ComponentIdentification.Current.Address();
            LiveLogPublisher.DestroyInstance(localAddress, localAddress);
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentLiveLogManagementClientLocal()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentLiveLogManagementClientLocal>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Action<BaseLogicalAddress, DateTime, log4net.Core.Level, string> callback;
        #endregion
    }

    [System.ServiceModel.ServiceBehavior(
        // one instance of this class processes all messages on all threads
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        // one thread is allowed to run inside the instance at a time: this means that all the method within this class are thread safe
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class ComponentLiveLogManagementServer : IWcfComponentLiveLogger, IDisposable
    {
        #region constructor
        /// <summary>
        /// The host is built with this instance as the service object, so incoming SetLevel calls
        /// land on the method below.
        /// </summary>
        public ComponentLiveLogManagementServer(string hostName, int serverPort)
        {
            this.wcfHost = new WcfHost<IWcfComponentLiveLogger>(hostName, serverPort, this, false, false);
        }
        #endregion

        #region interface methods IWcfComponentLiveLogger
        /// <summary>
        /// OperationContext.Current is set only inside a WCF call, so this method must run as a
        /// service operation to obtain the caller's callback channel. Any exception is logged and
        /// not passed back to the caller.
        /// </summary>
        public void SetLevel(BaseLogicalAddress subscriber, BaseLogicalAddress service, log4net.Core.Level level)
        {
            try
            {
                if (level != log4net.Core.Level.Off)
                    LiveLogPublisher.CreateInstance(subscriber, service, level, System.ServiceModel.OperationContext.Current.GetCallbackChannel<IWcfComponentLiveLoggerCallback>());
                else
                    LiveLogPublisher.DestroyInstance(subscriber, service);
            }
            catch (Exception e)
            {
                log.Error("Error in SetLevel", e);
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
        /// <summary>
        /// Disposes the host first and then calls LiveLogPublisher.RemoveAll; the finalizer path
        /// does neither.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (this.wcfHost != null) this.wcfHost.Dispose();
            LiveLogPublisher.RemoveAll();
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentLiveLogManagementServer()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentLiveLogManagementServer>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IWcfHost wcfHost;
        #endregion
    }
}
