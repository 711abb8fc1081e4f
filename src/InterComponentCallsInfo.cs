/*
 * Carries one-way and two-way inter-component call counts as an immutable DataContract record; the
 * counts are unsigned, so negative values cannot be stored. ToStrings renders it for the textual
 * state dump.
 */
using Solrovia.ResourceManagement;
using Solrovia.Management;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Defines a class for carrying inter-component communication info between services.
   /// </summary>
   [DataContract, System.Serializable]
   public class InterComponentCallsInfo : IStateItem
   {
      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="numOneWayCalls">Count of one-way inter-component communication calls.</param>
      /// <param name="numTwoWayCalls">Count of two-way inter-component communication calls.</param>
      public InterComponentCallsInfo(uint numOneWayCalls, uint numTwoWayCalls)
      {
         NumOneWayCalls = numOneWayCalls;
         // Setters are private, so values are fixed here or by deserialization.
         NumTwoWayCalls = numTwoWayCalls;
      }

      /// <summary>
      /// Returns the one-way call count.
      /// </summary>
      [DataMember]
      public uint NumOneWayCalls { get; private set; }

      /// <summary>
      /// Returns the two-way call count.
      /// </summary>
      [DataMember]
      public uint NumTwoWayCalls { get; private set; }

      //---- IStateItem
      public void ToStrings(IList<string> list, int level)
      {
         // Adds two lines, one-way before two-way, both at the padding for level; the labels come
         // from resource strings, so the output is localized.
         list.Add(StateItem.GetPadding(level) +
            StateItem.NameAndValue(
               ResourceManager.GetString("ComponentState_InterComponentOneWay"),
               NumOneWayCalls
            )
         );
         list.Add(StateItem.GetPadding(level) +
            StateItem.NameAndValue(
               ResourceManager.GetString("ComponentState_InterComponentTwoWay"),
               NumTwoWayCalls
            )
         );
      }//ToStrings
   }//InterComponentCallsInfo
}
