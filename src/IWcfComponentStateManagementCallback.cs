using System;
using Solrovia.Emcs.MessageBus;
using System.ServiceModel;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides server-to-client communications for IComponentState WCF channel - i.e. to the subscriber.
   /// </summary>
   [ServiceContract(Namespace = "http://WcfCommon")]
   public interface IWcfComponentStateManagementCallback : IDisposable
   {
      /// <summary>
      /// Subscribers implement this method to receive callbacks from the state component.
      /// </summary>
      /// <param name="publisher">Service that is sending the update.</param>
      /// <param name="mode">Flags set indicating which modes the update relates to. This can include a bitwise or of the values in <see cref="ComponentStateItem.Mode"/>.</param>
      /// <param name="stateItemAsByteArray">Serialized collection of the actual state being sent with the callback.
      /// The state in this collection will include only the requested data that corresponds to the modes bit settings.</param>
      /// <returns>true-to continue receiving updates, false-otherwise.</returns>
      [OperationContract(IsOneWay = false)]
      bool Update(BaseLogicalAddress publisher, int mode, byte[] stateItemAsByteArray);

      /// <summary>
      /// Request server to close the channel from its side
      /// </summary>
      [OperationContract(IsOneWay = true)]
      void CloseChannel();
   }
}
