using System;
using System.Globalization;
using log4net;
using log4net.Core;

namespace Solrovia.Diagnostics
{
    /// <summary>
    /// Logs through log4net and hands each message on to the process's <see cref="LiveLogger"/>.
    /// </summary>
    public class SolroviaLogger
    {
        #region constructor
        private SolroviaLogger(ILogger logger)
        {
            this.logger = logger;
        }
        #endregion

        #region static members
        /// <summary>
        /// Gets every message logged, whatever log4net is configured to write.
        /// </summary>
        public static ILiveLogger LiveLogger { get; set; }

        /// <summary>
        /// The logger is named after the type, followed by the name when one is given.
        /// </summary>
        public static SolroviaLogger GetLogger(Type type, string name = null)
        {
            var loggerName = name == null ? type.FullName : type.FullName + "." + name;
            return new SolroviaLogger(LogManager.GetLogger(type.Assembly, loggerName).Logger);
        }

        /// <summary>
        /// Until the result is disposed, exceptions logged on this thread are written by their
        /// message alone, without their stack.
        /// </summary>
        public static IDisposable DisableLoggingStackForVerboseExceptions()
        {
            stackDisabled++;
            return new StackDisabling();
        }
        #endregion

        #region public methods
        public void InfoFormat(string format, params object[] args)
        {
            log(Level.Info, string.Format(CultureInfo.InvariantCulture, format, args), null);
        }

        public void Warn(string message, Exception exception = null)
        {
            log(Level.Warn, message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            log(Level.Error, message, exception);
        }
        #endregion

        #region private methods
        private void log(Level level, string message, Exception exception)
        {
            if (exception != null && stackDisabled > 0)
            {
                message += ": " + exception.Message;
                exception = null;
            }
            this.logger.Log(typeof(SolroviaLogger), level, message, exception);

            // a live logger that logs in turn is not handed its own messages again
            var liveLogger = LiveLogger;
            if (liveLogger == null || handingOn)
                return;
            handingOn = true;
            try
            {
                liveLogger.Log(level, this.logger.Name, exception == null ? message : message + Environment.NewLine + exception);
            }
            finally
            {
                handingOn = false;
            }
        }
        #endregion

        #region private classes
        private sealed class StackDisabling : IDisposable
        {
            public void Dispose()
            {
                stackDisabled--;
            }
        }
        #endregion

        #region private fields
        private readonly ILogger logger;

        [ThreadStatic]
        private static int stackDisabled;
        [ThreadStatic]
        private static bool handingOn;
        #endregion
    }
}
