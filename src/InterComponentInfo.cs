/*
 * Groups optional timing and call-count records of inter-component traffic into one state item
 * whose ToStrings delegates to each part at the same level. The parameterless constructor leaves
 * both parts null, and ToStrings skips any null part.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solrovia.Management;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Defines a class providing inter-component information.
   /// </summary>
   [DataContract, System.Serializable]
   public class InterComponentInfo : IStateItem
   {
      /// <summary>
      /// Default constructor.
      /// </summary>
      public InterComponentInfo() { }

      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="timingInfo">InterComponentTimingInfo object containing inter-component timing information.</param>
      /// <param name="callsInfo">InterComponentCallsInfo object containing inter-component calls information.</param>
      public InterComponentInfo(InterComponentTimingInfo timingInfo, InterComponentCallsInfo callsInfo)
      {
         // Either argument may be null; ToStrings checks each part before use.
         TimingInfo = timingInfo;
         CallsInfo = callsInfo;
      }

      /// <summary>
      /// Object containing inter-component timing information.
      /// </summary>
      [DataMember]
      public InterComponentTimingInfo TimingInfo { get; private set; }

      /// <summary>
      /// Object containing inter-component calls information.
      /// </summary>
      [DataMember]
      public InterComponentCallsInfo CallsInfo { get; private set; }

      //---- IStateItem
      public void ToStrings(IList<string> list, int level)
      {
         // Show overall inter-component state.
         if (TimingInfo != null) TimingInfo.ToStrings(list, level);
         // Timing lines come before call-count lines, all at the caller's indent, so up to four
         // sibling lines appear.
         if (CallsInfo != null) CallsInfo.ToStrings(list, level);
      }//ToStrings
   }//InterComponentInfo
}
