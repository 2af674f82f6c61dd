namespace LormeDor.Front.UI
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Runs the plug-in's windows on one UI thread of its own, started at first use.
    /// </summary>
    public static class UiDispatcher
    {
        private static readonly object Sync = new object();

        private static Dispatcher _dispatcher;

        /// <summary>
        /// Queues the action on the plug-in's UI thread.
        /// </summary>
        public static void DispatcherCallback(Action action)
        {
            lock (Sync)
            {
                if (_dispatcher == null)
                {
                    using (var started = new ManualResetEventSlim())
                    {
                        var thread = new Thread(() =>
                        {
                            _dispatcher = Dispatcher.CurrentDispatcher;
                            started.Set();
                            Dispatcher.Run();
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start();
                        started.Wait();
                    }
                }
            }

            _dispatcher.BeginInvoke(action);
        }
    }
}
