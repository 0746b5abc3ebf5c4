using System;
using System.Threading;
using System.Windows;

namespace MediaController.Utils
{
    /// <summary>
    /// Keeps one running copy per name: a later copy signals the first one, which brings its main
    /// window to the front, and exits.
    /// </summary>
    public static class WpfSingleInstance
    {
        // Held for the life of the process so the named event stays open.
        private static EventWaitHandle activateEvent;

        public static void Make(string name, Application app)
        {
            bool createdNew;
            activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, name, out createdNew);

            if (!createdNew)
            {
                activateEvent.Set();
                Environment.Exit(0);
            }

            // Waits on a pool thread, and again after each signal, for the whole process life.
            ThreadPool.RegisterWaitForSingleObject(activateEvent, (state, timedOut) =>
            {
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window window = app.MainWindow;
                    if (window != null)
                    {
                        // Restore brings a minimized window back to the state it had before.
                        if (window.WindowState == WindowState.Minimized)
                            SystemCommands.RestoreWindow(window);
                        window.Activate();
                    }
                }));
            }, null, Timeout.Infinite, false);
        }
    }
}
