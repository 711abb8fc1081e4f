using System;
using System.ServiceModel;

namespace Solrovia.WcfLib
{
    /// <summary>
    /// A channel to a service of contract T, raising ChannelFaulty when the channel faults.
    /// </summary>
    public class WcfClient<T> : IDisposable
    {
        #region event
        public event EventHandler ChannelFaulty;
        #endregion

        #region constructor
        protected WcfClient(ChannelFactory<T> channelFactory)
        {
            this.channelFactory = channelFactory;
            this.ServerProxy = channelFactory.CreateChannel();
            var channel = (ICommunicationObject)this.ServerProxy;
            channel.Faulted += (sender, e) => this.ChannelFaulty?.Invoke(this, EventArgs.Empty);
            channel.Open();
        }
        #endregion

        #region properties
        public T ServerProxy { get; private set; }
        #endregion

        #region interface methods IDisposable
        public void Dispose()
        {
            // Mono's WCF never completes the close handshake of a duplex session channel (Close
            // waits out its timeout), so the channel is aborted; the service sees it end either way.
            ((ICommunicationObject)this.ServerProxy).Abort();
            try
            {
                this.channelFactory.Close();
            }
            catch (Exception)
            {
                this.channelFactory.Abort();
            }
        }
        #endregion

        #region private fields
        private readonly ChannelFactory<T> channelFactory;
        #endregion
    }

    /// <summary>
    /// A duplex channel to a WcfHost&lt;TServer&gt; on hostName:port; the service's callbacks go to
    /// the callback instance.
    /// </summary>
    public class WcfDuplexClient<TServer, TCallback> : WcfClient<TServer>
    {
        public WcfDuplexClient(string hostName, int port, TCallback callbackInstance)
            : base(new DuplexChannelFactory<TServer>(new InstanceContext(callbackInstance), new NetTcpBinding(SecurityMode.None), new EndpointAddress(WcfEndpoint.Address<TServer>(hostName, port))))
        {
        }
    }
}
