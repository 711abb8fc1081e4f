using System;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Defines an interface for retrieving component state.
   /// </summary>
   public interface IComponentStateManager : IDisposable
   {
      /// <summary>
      /// Returns the desired ComponentStateItem for the calling client.  Contents of the ComponentStateItem will be based on the "mode" parameter provided in the call.
      /// </summary>
      /// <param name="mode">Flags indicating the type of state information to retrieve and use in the <see cref="ComponentStateItem"/>.</param>
      /// <param name="linkedService">Service call relates to - in the case when Mode.Component is specified, the address of the component is unknown and needs to be determined from the service.</param>
      /// <param name="parameters">Further parameters that configured the requested information.</param>
      /// <returns>Returns the generated state item.</returns>
      ComponentStateItem GetState(ComponentStateItem.Mode mode, BaseLogicalAddress linkedService, object parameters);

      /// <summary>
      /// Memory meter.
      /// </summary>
      MemoryMeter MemoryMeter { get; }

      /// <summary>
      /// Cpu usage meter.
      /// </summary>
      CpuUsageMeter CpuUsageMeter { get; }
   }
}
