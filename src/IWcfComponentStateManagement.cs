using Solrovia.Emcs.MessageBus;
using System.ServiceModel;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides request / response containment for IComponentState WCF channel.
   /// </summary>
   [ServiceContract(Namespace = "http://WcfCommon", CallbackContract = typeof(IWcfComponentStateManagementCallback))]
   public interface IWcfComponentStateManagement
   {
      /// <summary>
      /// Requests the component state for the given mode.
      /// 
      /// See <see cref="ComponentStateItem"/> for the state collected for each mode.
      /// </summary>
      /// <param name="mode">Pass one of the <see cref="ComponentStateItem.Mode"/>'s.</param>
      /// <param name="linkedService">Provides link to authoritative service instance that component state item will focus on.</param>
      /// <param name="parameters">Additional parameters as may be required when requesting state from a component.</param>
      /// <returns>Serialized data contained in requested state.</returns>
      [OperationContract(IsOneWay = false)]
      byte[] GetState(int mode, BaseLogicalAddress linkedService, object parameters);

      /// <summary>
      /// Subscribes consumer to component state updates.
      /// 
      ///   Consumer will receive periodic update of the component state, as specified by modes.
      /// </summary>
      /// <param name="subscriber">Service that is subscribing.</param>
      /// <param name="mode">Provide bitwise ored collection of <see cref="ComponentStateItem.Mode"/>'s to receive.</param>
      /// <param name="linkedService">Provides link to authoritative service instance that component state item will focus on.</param>
      /// <param name="frequency">Frequency with which update events arrive to client.</param>
      /// <param name="parametersAsByteArray">Serialized data describing additional parameters relating to what client would like updates to be generated about.</param>
      [OperationContract(IsOneWay = true)]
      void Subscribe(BaseLogicalAddress subscriber, int mode, BaseLogicalAddress linkedService, int frequency, byte[] parametersAsByteArray);
   } //IWcfComponentStateManagement
}
