/*
 * Immutable pair of a subscriber id and its remaining queue capacity, compared by value and shown
 * as a name/value string. It is not an IStateItem itself; SubscribersMessageQueueSizeInfo lists
 * instances of it.
 */
using Solrovia.ResourceManagement;
using Solrovia.Utilities;
using Solrovia.Management;
using System;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides subscriberMessageQueueSize information required for sending messages to a subscriber.
   /// </summary>
   [DataContract, System.Serializable]
   public class SubscriberMessageQueueSizeInfo
   {
      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="subscriberUId">The unique id of the subscriber.</param>
      /// <param name="size">The number of remaining messages that can be stored by this connection before the connection stop sending messages.</param>
      public SubscriberMessageQueueSizeInfo(string subscriberUId, Int32 size)
      {
         SubscriberUId = subscriberUId;
         Size = size;
      }

      /// <summary>
      /// Subscriber's unique id
      /// </summary>
      [DataMember]
      public string SubscriberUId { get; private set; }

      /// <summary>
      /// The number of remaining messages that can be stored by this connection before the connection stop sending messages.
      /// </summary>
      [DataMember]
      public Int32 Size { get; private set; }

      public override string ToString()
      {
         // Uses the shared StateItem.NameAndValue format, with the id as the name.
         return StateItem.NameAndValue(SubscriberUId, Size);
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

         var that = obj as SubscriberMessageQueueSizeInfo;
         if (that == null)
         {
            return false;
         }

         // Ordinal string equality on the id plus equal size; two instances with null ids are
         // equal when their sizes match.
         return SubscriberUId == that.SubscriberUId && Size == that.Size;
      }

      public override int GetHashCode()
      {
         // Built from the same two fields Equals compares, with Size boxed into the object array.
         return Utilities.Utilities.AggregateHashCodeFor(new object[] { SubscriberUId, Size });
      }
   }
}
