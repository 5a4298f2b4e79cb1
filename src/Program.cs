/*
 * Starts the WPF application only when no other process holds the named system mutex, so a second
 * launch just returns.
 */
using System;
using System.Threading;

namespace AIPhotoUpscaler
{
    class Program
    {
        private const string AppMutexName = "FB8FDFJ41B-522B7-4EDS38-B13127-9NZ9HJZNHNT6_BackgroundRemoverTool";

        [STAThread]
        private static void Main(string[] args)
        {
            // check to see if an instance is already running
            using (Mutex mutex = new Mutex(false, AppMutexName))
            {
                // A zero timeout tests ownership without waiting; false means another instance
                // owns the mutex, so Main exits without a window.
                if (mutex.WaitOne(0, false))
                {
                    // start running app
                    App app = new App();
                    app.InitializeComponent();
                    // Run blocks until the application exits, so the mutex stays owned for the
                    // whole session inside the using block.
                    app.Run();
                }
            }
        }
    }
}
