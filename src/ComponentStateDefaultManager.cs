using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Solrovia.Diagnostics;
using Solrovia.Server.Configuration;

namespace Solrovia.ComponentState
{
    [System.ServiceModel.ServiceBehavior(
        // one instance of this class processes all messages on all threads
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        // this means that all the method within this class need be thread safe, BUT there are callbacks out of the server (Update) 
        // which could for example can call back into GetState....
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class ComponentStateDefaultManager : IComponentStateManager, IDisposable, ILiveLogManager, ILiveLogger
    {
        #region constructor
        public ComponentStateDefaultManager()
        {
            this.CpuUsageMeter = new CpuUsageMeter();
            this.MemoryMeter = new MemoryMeter();

            try
            {
                // NB if no WCF section exists nothing happens - meaning that wcf cannot be used to contact this component
                // we do not use the WCF environment because the logging environment could be initialized before we are ready to access WCF
                if (WcfSection.Current.Server.Port != 0)
                {
                    this.wcfComponentStateManagementServer = new ComponentStateManagementServer(WcfSection.Current.Server.Address, WcfSection.Current.Server.Port, this);
                    this.wcfComponentLiveLogManagementServer = new ComponentLiveLogManagementServer(WcfSection.Current.Server.Address, WcfSection.Current.Server.Port);
                }
                else
                {
                    log.Warn("WCF section is missing from config or port=0");
                }
            }
            catch (Exception e)
            {
                log.Warn("WCF Config error", e);
            }

            // remember us, for later use
            LiveLogPublisher.LiveLogLevelManager = this;
            SolroviaLogger.LiveLogger = this;
        }
        #endregion

        #region properties
        public MemoryMeter MemoryMeter { get; private set; }
        public CpuUsageMeter CpuUsageMeter { get; private set; }
        #endregion

        #region interface methods IComponentStateManager
        // mode defaults to Standard in virtually all subcomponents
        public virtual ComponentStateItem GetState(ComponentStateItem.Mode mode, Emcs.MessageBus.BaseLogicalAddress linkedService, object parameters)
        {
            switch (mode)
            {
                // use the new ComponentStateItem constructor that just initializes the root name - the state-handler will populate it.
                // remember the state-handler will not have been properly initialized in its constructor (due to the squirlyness of the initializer)
                // leave the state handler to supply this info
                case ComponentStateItem.Mode.Standard: return new ComponentStateItem();
                case ComponentStateItem.Mode.Extended:
                    {
                        ComponentStateItem componentState = new ComponentStateItem();
                        componentState.SubItems.Add(new SystemStateInfo(MemoryMeter.GetMemoryStatus(), CpuUsageMeter.GetUsage()));
                        return componentState;
                    }
            }
            return null;
        }

        public virtual void SetLevel(Emcs.MessageBus.BaseLogicalAddress service, log4net.Core.Level level)
        {
            log.InfoFormat("Setting live log level to {0}", level.DisplayName);
            this.liveLogLevel = level;
        }
        #endregion

        #region interface methods ILiveLogger
        public virtual void Log(log4net.Core.Level messageLevel, string loggerName, string message)
        {
            if (WhetherToLogMessage(messageLevel, loggerName))
            {
                try
                {
                    LiveLogPublisher.Log(ComponentIdentification.Current.Address(), DateTime.UtcNow, messageLevel, message);
                }
                catch
                {
                }
            }
        }
        #endregion

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "loggerName")]
        protected bool WhetherToLogMessage(log4net.Core.Level messageLevel, string loggerName)
        {
            if (messageLevel >= this.liveLogLevel)
            {
                return true;
            }
            return false;
        }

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

            if (this.wcfComponentStateManagementServer != null) this.wcfComponentStateManagementServer.Dispose();
            if (this.wcfComponentLiveLogManagementServer != null) this.wcfComponentLiveLogManagementServer.Dispose();
            if (this.CpuUsageMeter != null) this.CpuUsageMeter.Dispose();
        }
        #endregion

        #region destructor
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        ~ComponentStateDefaultManager()
        {
            this.Dispose(false);
            DebuggingAsserter<ComponentStateDefaultManager>.DisplayAlertIfDebuggee(this);
        }
        #endregion

        #region private fields
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ComponentStateManagementServer wcfComponentStateManagementServer;
        private readonly ComponentLiveLogManagementServer wcfComponentLiveLogManagementServer;

        private log4net.Core.Level liveLogLevel = log4net.Core.Level.Off;
        #endregion
    }
}
