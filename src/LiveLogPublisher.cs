/*
 * Keeps a process-wide registry of live-log publishers, one per (subscriber, service) pair, and
 * forwards each log message of a service over a WCF callback to every subscriber whose requested
 * level it meets. CreateInstance and the two-argument DestroyInstance add or remove a pair,
 * recompute the service's lowest requested level around the change, and call LiveLogLevelManager
 * only when that level moves. The static Log drops a pair whose callback throws and sets the
 * service to Level.Off when it finds no pairs. All registry access runs under the single sync
 * lock, which is re-entered when Dispose runs from inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using log4net.Core;

namespace Solrovia.ComponentState
{
   public class LiveLogPublisher : IDisposable
   {
      private readonly BaseLogicalAddress subscriber;
      private readonly BaseLogicalAddress service;
      private readonly Level level;
      private readonly IWcfComponentLiveLoggerCallback wcfCallback;

      /// <summary>
      /// Keyed by (subscriber, service); Tuple equality defers to the addresses' Equals, so a
      /// repeated pair maps to the same slot.
      /// </summary>
      private static readonly IDictionary<Tuple<BaseLogicalAddress, BaseLogicalAddress>, LiveLogPublisher> publishers = new Dictionary<Tuple<BaseLogicalAddress, BaseLogicalAddress>, LiveLogPublisher>();
      private static readonly object sync = new object();
      private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);
      /// <summary>
      /// Must be assigned before any call that changes a service's minimum level, as it is
      /// dereferenced without a null check.
      /// </summary>
      public static ILiveLogManager LiveLogLevelManager { get; set; }

      public static void CreateInstance(BaseLogicalAddress subscriber, BaseLogicalAddress service, Level level, IWcfComponentLiveLoggerCallback wcfCallback)
      {
         lock (sync)
         {
            // Level before the change, compared below so SetLevel runs only when the minimum
            // actually moves.
            var oldLiveLogLevel = calculateMinLevel(service);

            // there has to be one publisher pair (subscriber, service) only
            LiveLogPublisher oldInstance;
            var key = new Tuple<BaseLogicalAddress, BaseLogicalAddress>(subscriber, service);
            if (publishers.TryGetValue(key, out oldInstance))
            {
               log.InfoFormat("{0}:{1}:{2} - replacing instance", subscriber, service, level);
               // Dispose removes the old entry from publishers; the lock is re-entrant for this
               // thread, so the nested lock in Dispose does not block.
               oldInstance.Dispose();
            }
            var instance = new LiveLogPublisher(subscriber, service, level, wcfCallback);
            publishers[key] = instance;

            // E.g. an existing subscriber at Error plus a new one at Info gives Info, so
            // SetLevel(service, Info) is called; a later Warn subscriber leaves the minimum at
            // Info and no call is made.
            var newLiveLogLevel = calculateMinLevel(service);
            if (newLiveLogLevel != oldLiveLogLevel)
            {
               log.InfoFormat("Changing live log level from {0} to {1}", oldLiveLogLevel, newLiveLogLevel);
               LiveLogLevelManager.SetLevel(service, newLiveLogLevel);
            }
         }
      }

      public static void DestroyInstance(BaseLogicalAddress service)
      {
         lock (sync)
         {
            // Snapshot, because each Dispose removes an entry and the dictionary cannot change
            // while it is being enumerated.
            var publisherPairs = publishers.ToArray();
            for (var i = publisherPairs.Length - 1; i >= 0; i--)
            {
               var kvp = publisherPairs[i];
               if (kvp.Key.Item2 == service)
               {
                  log.InfoFormat("Destroying publisher {0}", kvp.Value);
                  // Only the registry entry is removed; this overload does not recalculate or
                  // reset the service's live level.
                  kvp.Value.Dispose();
               }
            }
         }
      }

      public static void DestroyInstance(BaseLogicalAddress subscriber, BaseLogicalAddress service)
      {
         lock (sync)
         {
            var oldLiveLogLevel = calculateMinLevel(service);

            LiveLogPublisher publisher;
            var key = new Tuple<BaseLogicalAddress, BaseLogicalAddress>(subscriber, service);
            if (publishers.TryGetValue(key, out publisher))
            {
               // there has to be exactly one publisher pair (subscriber, service) only
               publisher.Dispose();
               // E.g. subscribers at Info and Error: removing the Info one raises the minimum to
               // Error; removing the last one yields Level.Off.
               var newLiveLogLevel = calculateMinLevel(service);
               if (newLiveLogLevel != oldLiveLogLevel)
               {
                  log.InfoFormat("Changing live log level from {0} to {1}", oldLiveLogLevel, newLiveLogLevel);
                  LiveLogLevelManager.SetLevel(service, newLiveLogLevel);
               }
            }
         }
      }

      public static void RemoveAll()
      {
         lock (sync)
         {
            // Ends because each Dispose removes the entry it was called on.
            while (publishers.Any())
               publishers.First().Value.Dispose();
         }
      }

      private LiveLogPublisher(BaseLogicalAddress subscriber, BaseLogicalAddress service, Level level, IWcfComponentLiveLoggerCallback wcfCallback)
      {
         this.subscriber = subscriber;
         this.service = service;
         this.level = level;
         this.wcfCallback = wcfCallback;
      }

      public static void Log(BaseLogicalAddress service, DateTime timeStamp, Level messageLevel, string message)
      {
         try
         {
            lock (sync)
            {
               // Copied to an array because a failed publisher is removed from publishers inside
               // the loop.
               var serviceSubscribers = publishers.Where(kvp => kvp.Key.Item2 == service).Select(kvp => kvp.Value).ToArray();
               if (serviceSubscribers.Any())
               {
                  foreach (var publisher in serviceSubscribers)
                  {
                     // log4net levels order by value, lower being more verbose: a publisher at
                     // Info receives Info, Warn and Error messages but not Debug.
                     if (publisher.level <= messageLevel)
                     {
                        if (!publisher.Log(timeStamp, messageLevel, message))
                        {
                           // Removes this pair and may raise the service's level if this pair held
                           // the minimum.
                           DestroyInstance(publisher.subscriber, service);
                        }
                     }
                  }
               }
               else
               {
                  log.InfoFormat("{0}: setting live log level to Off, as no subscribers", service);
                  // Reached when a service still emits live messages with no pairs left, so its
                  // live logging is switched off.
                  LiveLogLevelManager.SetLevel(service, Level.Off);
               }
            }
         }
         catch (Exception ex)
         {
            // Any exception from the loop is logged here and not passed back to the caller.
            log.Error("Error when logging", ex);
         }
      }

      /// <summary>
      /// Returns false when the callback throws; the static Log uses that to drop the pair.
      /// </summary>
      public bool Log(DateTime timeStamp, Level messageLevel, string message)
      {
         var success = false;
         try
         {
            wcfCallback.Log(service, timeStamp, messageLevel, message);
            success = true;
         }
         catch (Exception ex)
         {
            using (SolroviaLogger.DisableLoggingStackForVerboseExceptions())
               log.Error(string.Format("{0}:{1} - failed to publish live log message; stopping publishing to this subscriber", subscriber, service), ex);
            // Closing runs on a thread-pool task, so this method returns without waiting for the
            // channel.
            System.Threading.Tasks.Task.Run(() => wcfCallback.CloseChannel());
         }
         return success;
      }

      public override string ToString()
      {
         return string.Format("{0}:{1}", subscriber, service);
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         // The finalizer path skips the registry removal; only an explicit Dispose changes
         // publishers.
         if (!disposing)
         {
            return;
         }
         lock (sync)
         {
            publishers.Remove(new Tuple<BaseLogicalAddress, BaseLogicalAddress>(subscriber, service));
         }
      }

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
      ~LiveLogPublisher()
      {
         Dispose(false);
         DebuggingAsserter<LiveLogPublisher>.DisplayAlertIfDebuggee(this);
      }

      private static Level calculateMinLevel(BaseLogicalAddress service)
      {
         // Lowest requested level among this service's publishers, or Level.Off when it has none.
         var subscribers = publishers.Values.Where(p => p.service == service).ToArray();
         if (!subscribers.Any())
            return Level.Off;

         return subscribers.Min(p => p.level);
      }
   }
}
