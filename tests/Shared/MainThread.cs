using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace TestSupport
{
    /// <summary>
    /// Runs test code on a thread named "main", as the host names its UI thread: the persistent
    /// data layer gives every other thread a database scope of its own.
    /// </summary>
    public static class MainThread
    {
        public static void Run(Action action)
        {
            Run("main", action);
        }

        /// <summary>Runs test code on a thread of the given name, as a worker thread of the host.</summary>
        public static void Run(string name, Action action)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception error)
                {
                    failure = error;
                }
            });
            thread.Name = name;
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
