/*
 * Wraps an array of (port, protocol name) pairs for state reporting, with value equality so two
 * instances holding the same pairs in the same order compare equal. ToStrings and ToString format
 * the pairs the same way, each as port:name separated by spaces.
 */
using Solrovia.ResourceManagement;
using Solrovia.Utilities;
using Solrovia.Management;
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides protocol service information in the form of pairs of ports and protocol names.
   /// </summary>
   [DataContract, System.Serializable]
   public class ProtocolServicePortsInfo : IStateItem
   {
      /// <summary>
      /// Constructor with initializer param.
      /// </summary>
      /// <param name="portPairs">Port / protocol pairs representing port and protocol information.</param>
      public ProtocolServicePortsInfo(Tuple<int, string>[] portPairs)
      {
         // Stored by reference, not copied; the array must not be null, since ToStrings, ToString,
         // Equals and GetHashCode all dereference it.
         PortPairs = portPairs;
      }

      //---- IStateItem
      public void ToStrings(IList<string> list, int level)
      {
         // Header line at level, then all pairs on one line one level deeper.
         list.Add(StateItem.GetPadding(level) + ResourceManager.GetString("ComponentState_PortsInfo"));
         StringBuilder sb = new StringBuilder();
         sb.Append(StateItem.GetPadding(level + 1));
         foreach (Tuple<int, string> pair in PortPairs)
            sb.Append(pair.Item1.ToString() + ":" + pair.Item2 + " ");

         // E.g. pairs (80, "http") and (443, "https") give "80:http 443:https" after TrimEnd
         // removes the trailing space.
         list.Add(sb.ToString().TrimEnd());
      }//ToStrings

      /// <summary>
      /// Port / protocol pairs.
      /// </summary>
      [DataMember]
      public Tuple<int, string>[] PortPairs { get; private set; }

      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();
         foreach (Tuple<int, string> pair in PortPairs)
            sb.Append(pair.Item1.ToString() + ":" + pair.Item2 + " ");

         return sb.ToString().TrimEnd();
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         if (obj == null)
         {
            return false;
         }

         var that = obj as ProtocolServicePortsInfo;
         if (that == null)
         {
            return false;
         }

         if (PortPairs.Length != that.PortPairs.Length)
         {
            return false;
         }

         for (var i = 0; i < PortPairs.Length; i++)
         {
            // Order matters: Tuple.Equals compares port and name item by item, so the same pairs
            // in a different order are unequal.
            if (!PortPairs[i].Equals(that.PortPairs[i]))
            {
               return false;
            }
         }

         return true;
      }

      public override int GetHashCode()
      {
         // Covariance lets the tuple array pass to the aggregate hash helper without copying.
         return Utilities.Utilities.AggregateHashCodeFor(PortPairs);
      }
   }//ProtocolServicePortsInfo
}
