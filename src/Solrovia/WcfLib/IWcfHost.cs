using System;

namespace Solrovia.WcfLib
{
    /// <summary>
    /// A service served over WCF until disposed.
    /// </summary>
    public interface IWcfHost : IDisposable
    {
    }
}
