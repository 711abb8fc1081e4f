/*
 * Contract through which live-log publishing pushes a service's recomputed minimum log level, or
 * Level.Off, to that service's logger.
 */
using log4net.Core;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.ComponentState
{
   public interface ILiveLogManager
   {
      /// <summary>
      /// Sets the live log level.
      /// </summary>
      /// <param name="service">Address of the service whose logger will be setting a new level.</param>
      /// <param name="level">New level.</param>
      void SetLevel(BaseLogicalAddress service, Level level);
   }
}
