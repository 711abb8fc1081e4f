using System.Diagnostics;

namespace Solrovia.Diagnostics
{
    public static class DebuggingAsserter<T>
    {
        /// <summary>
        /// Called from a finalizer: when a debugger is attached, alerts that the instance was
        /// not disposed.
        /// </summary>
        public static void DisplayAlertIfDebuggee(T instance)
        {
            if (Debugger.IsAttached)
                Debug.Fail(typeof(T).FullName + " was finalized without being disposed: " + instance);
        }
    }
}
