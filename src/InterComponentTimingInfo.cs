/*
 * Immutable DataContract record of an unsigned latency and a signed delta between calls, rendered
 * by ToStrings as two labelled lines at the same indent.
 */
using Solrovia.ResourceManagement;
using Solrovia.Management;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Defines a class for carrying inter-component timing information.
   /// </summary>
   [DataContract, System.Serializable]
   public class InterComponentTimingInfo : IStateItem
   {
      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="latency">Time in milliseconds spent waiting for a response, if a two-way call was made.</param>
      /// <param name="delta">A measure of the execution time delay between separate calls.</param>
      public InterComponentTimingInfo(uint latency, int delta)
      {
         Latency = latency;
         // Delta is signed, so negative values are kept.
         Delta = delta;
      }

      /// <summary>
      /// Returns the latency.
      /// </summary>
      [DataMember]
      public uint Latency { get; private set; }

      /// <summary>
      /// Returns the delta.
      /// </summary>
      [DataMember]
      public int Delta { get; private set; }

      //--- IStateItem impl
      public void ToStrings(IList<string> list, int level)
      {
         // The latency line is added before the delta line; a negative Delta prints with its minus
         // sign.
         list.Add(StateItem.GetPadding(level) +
            StateItem.NameAndValue(ResourceManager.GetString("ComponentState_InterComponentLatency"), Latency));
         list.Add(StateItem.GetPadding(level) +
            StateItem.NameAndValue(ResourceManager.GetString("ComponentState_InterComponentDelta"), Delta));
      }//ToStrings
   }
}
