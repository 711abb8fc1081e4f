using System;
using log4net.Core;
using Solrovia.Emcs.MessageBus;
using System.ServiceModel;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides contract for publisher of live log
   /// </summary>
   [ServiceContract(Namespace = "http://WcfCommon", CallbackContract = typeof(IWcfComponentLiveLoggerCallback))]
   public interface IWcfComponentLiveLogger : IDisposable
   {
      /// <summary>
      /// Sets the filtering level on the services logger.
      /// </summary>
      /// <param name="subscriber">Logical address of the service subscribing.</param>
      /// <param name="service">Logical address of the service whose logger to setup.</param>
      /// <param name="level">Filtering level.</param>
      [OperationContract(IsOneWay = true)]
      void SetLevel(BaseLogicalAddress subscriber, BaseLogicalAddress service, Level level);
   }
}
