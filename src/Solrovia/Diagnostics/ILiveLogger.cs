using log4net.Core;

namespace Solrovia.Diagnostics
{
    /// <summary>
    /// Receives every message logged through <see cref="SolroviaLogger"/>.
    /// </summary>
    public interface ILiveLogger
    {
        void Log(Level messageLevel, string loggerName, string message);
    }
}
