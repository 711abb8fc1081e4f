using System;
using log4net.Core;
using Solrovia.Emcs.MessageBus;
using System.ServiceModel;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Receives the live log messages of the levels established via <see cref="IWcfComponentLiveLogger.SetLevel"/>.
   /// </summary>
   [ServiceContract(Namespace = "http://WcfCommon")]
   public interface IWcfComponentLiveLoggerCallback
   {
      /// <summary>
      /// Logs the message.
      /// </summary>
      /// <param name="component">Component sending the message.</param>
      /// <param name="timeStamp">Time the message was generated.</param>
      /// <param name="level">Message level.</param>
      /// <param name="message">Message to be sent.</param>
      [OperationContract(IsOneWay = true)]
      void Log(BaseLogicalAddress component, DateTime timeStamp, Level level, string message);

      /// <summary>
      /// Request server to close the channel from its side.
      /// </summary>
      [OperationContract(IsOneWay = true)]
      void CloseChannel();
   }
}
