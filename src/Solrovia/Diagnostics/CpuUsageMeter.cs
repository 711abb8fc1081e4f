using System;
using System.Diagnostics;

namespace Solrovia.Diagnostics
{
    /// <summary>
    /// Measures this machine's CPU use in percent, over the time since the previous reading.
    /// </summary>
    public class CpuUsageMeter : IDisposable
    {
        public CpuUsageMeter()
        {
            this.counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            this.counter.NextValue();
        }

        /// <summary>
        /// Null when the counter cannot be read.
        /// </summary>
        public int? GetUsage()
        {
            try
            {
                return (int)Math.Round(this.counter.NextValue());
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            this.counter.Dispose();
        }

        private readonly PerformanceCounter counter;
    }
}
