/*
 * WcfHost registers one WcfEndpoint on construction and unregisters it on disposal. WcfEndpoint
 * keeps, per host:port authority, the list of registered endpoints and the single ServiceHost
 * built from them. It rebuilds that host under one process-wide lock on every change. Each
 * endpoint serves as its own endpoint behavior and instance-context provider, so calls on its
 * address reach its own instance rather than the host's singleton. Closing an endpoint that was
 * never opened, or closing one twice, changes nothing.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Solrovia.WcfLib
{
    /// <summary>
    /// Serves the instance for contract T at net.tcp://hostName:port/T, until disposed.
    /// </summary>
    public class WcfHost<T> : IWcfHost
    {
        #region constructor
        public WcfHost(string hostName, int port, T instance, bool portSharingEnabled, bool reliableSessionEnabled)
        {
            var binding = new NetTcpBinding(SecurityMode.None, reliableSessionEnabled) { PortSharingEnabled = portSharingEnabled };
            this.endpoint = new WcfEndpoint(typeof(T), binding, WcfEndpoint.Address<T>(hostName, port), instance);
            WcfEndpoint.Open(this.endpoint);
        }
        #endregion

        #region interface methods IDisposable
        public void Dispose()
        {
            WcfEndpoint.Close(this.endpoint);
        }
        #endregion

        #region private fields
        private readonly WcfEndpoint endpoint;
        #endregion
    }

    /// <summary>
    /// One contract served by one instance. Mono's WCF listens on a TCP port once per process, so
    /// the endpoints on one host:port share a ServiceHost, opened again whenever one joins or
    /// leaves; each endpoint dispatches to its own instance.
    /// </summary>
    internal sealed class WcfEndpoint : IEndpointBehavior, IInstanceContextProvider
    {
        #region constructor
        public WcfEndpoint(Type contract, Binding binding, Uri address, object instance)
        {
            this.contract = contract;
            this.binding = binding;
            this.address = address;
            this.instance = instance;
        }
        #endregion

        #region static methods
        public static Uri Address<T>(string hostName, int port)
        {
            return new Uri(string.Format("net.tcp://{0}:{1}/{2}", hostName, port, typeof(T).Name));
        }

        public static void Open(WcfEndpoint endpoint)
        {
            lock (sync)
            {
                // Authority is the host and port part of the URI, such as "localhost:8000", so
                // every endpoint sharing it lands in one list and one ServiceHost.
                var key = endpoint.address.Authority;
                List<WcfEndpoint> endpoints;
                if (!endpointsByAuthority.TryGetValue(key, out endpoints))
                    endpointsByAuthority[key] = endpoints = new List<WcfEndpoint>();
                endpoints.Add(endpoint);
                // If the rebuilt host fails to open, the new endpoint is taken out and the host is
                // rebuilt from the remaining endpoints, so they are served again before the
                // exception propagates.
                try
                {
                    reopen(key);
                }
                catch
                {
                    endpoints.Remove(endpoint);
                    reopen(key);
                    throw;
                }
            }
        }

        public static void Close(WcfEndpoint endpoint)
        {
            lock (sync)
            {
                var key = endpoint.address.Authority;
                List<WcfEndpoint> endpoints;
                // Remove returns false for an endpoint that is not registered, so a repeated
                // Dispose does not rebuild the host.
                if (endpointsByAuthority.TryGetValue(key, out endpoints) && endpoints.Remove(endpoint))
                    reopen(key);
            }
        }

        private static void reopen(string key)
        {
            ServiceHost serviceHost;
            if (serviceHosts.TryGetValue(key, out serviceHost))
            {
                // The old host comes out of the map before it is closed, and the new one goes in
                // only after its Open succeeds, so the map never holds a host that failed to open.
                serviceHosts.Remove(key);
                // Mono's listener loop may not notice the close until the binding's close timeout (a minute) is over
                serviceHost.Close(TimeSpan.FromSeconds(2));
            }

            var endpoints = endpointsByAuthority[key];
            // When the last endpoint leaves, the authority's entry is dropped and no host is
            // opened.
            if (endpoints.Count == 0)
            {
                endpointsByAuthority.Remove(key);
                return;
            }
            // The first endpoint's instance becomes the host's singleton and sets its service
            // type; the other endpoints reach their own instances through their providers.
            serviceHost = new ServiceHost(endpoints[0].instance);
            foreach (var endpoint in endpoints)
                serviceHost.AddServiceEndpoint(endpoint.contract, endpoints[0].binding, endpoint.address).Behaviors.Add(endpoint);
            serviceHost.Open();
            // Mono's listener loop starts on a thread of its own and would miss a close that came before it runs
            Thread.Sleep(100);
            // Recorded only after the pause, so a Close that follows finds the host only once its
            // listener loop is running.
            serviceHosts[key] = serviceHost;
        }
        #endregion

        #region interface methods IEndpointBehavior
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // This runs on each open, and every rebuild opens a new ServiceHost, so the endpoint
            // gets a fresh context wrapping the same instance each time.
            this.instanceContext = new InstanceContext(this.instance);
            // With this endpoint as provider, GetExistingInstanceContext hands every message the
            // one context built above, so all calls share one instance.
            endpointDispatcher.DispatchRuntime.InstanceContextProvider = this;
            // Mono finds the callback contract of a session in this type, else the shared host's first service type
            endpointDispatcher.DispatchRuntime.Type = this.instance.GetType();
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion

        #region interface methods IInstanceContextProvider
        public InstanceContext GetExistingInstanceContext(Message message, IContextChannel channel)
        {
            return this.instanceContext;
        }

        public void InitializeInstanceContext(InstanceContext instanceContext, Message message, IContextChannel channel)
        {
        }

        public bool IsIdle(InstanceContext instanceContext)
        {
            // Reporting the context as never idle keeps it from being released between calls.
            return false;
        }

        public void NotifyIdle(InstanceContextIdleCallback callback, InstanceContext instanceContext)
        {
        }
        #endregion

        #region private fields
        private readonly Type contract;
        private readonly Binding binding;
        private readonly Uri address;
        private readonly object instance;
        private InstanceContext instanceContext;

        /// <summary>
        /// Authority mapped to its registered endpoints, in registration order; the first entry
        /// supplies the host's instance and binding.
        /// </summary>
        private static readonly IDictionary<string, List<WcfEndpoint>> endpointsByAuthority = new Dictionary<string, List<WcfEndpoint>>();
        private static readonly IDictionary<string, ServiceHost> serviceHosts = new Dictionary<string, ServiceHost>();
        /// <summary>
        /// Guards both dictionaries; Open and Close hold it across the whole rebuild, so rebuilds
        /// of a host never interleave.
        /// </summary>
        private static readonly object sync = new object();
        #endregion
    }
}
