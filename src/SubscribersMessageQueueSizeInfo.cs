/*
 * Collects the queue-size entries of several subscribers into one state item. ToStrings prints a
 * header followed by one indented line per subscriber, and two instances are equal when their
 * arrays hold equal entries in the same order.
 */
using Solrovia.ResourceManagement;
using Solrovia.Utilities;
using Solrovia.Management;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Provides subscriberMessageQueueSize information required for sending messages to a subscriber.
   /// </summary>
   [DataContract, System.Serializable]
   public class SubscribersMessageQueueSizeInfo : IStateItem
   {
      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="subscribers">Subscribers Information.</param>
      public SubscribersMessageQueueSizeInfo(SubscriberMessageQueueSizeInfo[] subscribers)
      {
         // Stored by reference; the array must not be null, as ToStrings, Equals and GetHashCode
         // dereference it.
         Subscribers = subscribers;
      }

      /// <summary>
      /// Array of subscribers Information.
      /// </summary>
      [DataMember]
      public SubscriberMessageQueueSizeInfo[] Subscribers { get; private set; }

      //---- IStateItem
      public void ToStrings(IList<string> list, int level)
      {
         list.Add(StateItem.GetPadding(level) + ResourceManager.GetString("ComponentState_MessageQueueSize"));
         var subscriberPadding = StateItem.GetPadding(level + 1);
         foreach (var subscriber in Subscribers)
         {
            // Concatenation calls the entry's ToString, so each line is the padding plus the
            // NameAndValue of id and size.
            list.Add(subscriberPadding + subscriber);
         }
      }//ToStrings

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

         var that = obj as SubscribersMessageQueueSizeInfo;
         if (that == null)
         {
            return false;
         }

         if (Subscribers.Length != that.Subscribers.Length)
         {
            return false;
         }

         for (var i = 0; i < Subscribers.Length; i++)
         {
            // Element-wise comparison in order, delegating to
            // SubscriberMessageQueueSizeInfo.Equals.
            if (!Subscribers[i].Equals(that.Subscribers[i]))
               return false;
         }

         return true;
      }

      public override int GetHashCode()
      {
         // Covariance passes the entries as objects, so the hash follows each entry's GetHashCode.
         return Utilities.Utilities.AggregateHashCodeFor(Subscribers);
      }
   }
}
