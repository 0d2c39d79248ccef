/*
 * Allows one running host at a time: the first start creates and owns a named mutex, and any later
 * start finds it already exists, opens no window and shuts down.
 */
using System.Threading;
using System.Windows;

namespace InGameHost
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so that the owned mutex stays referenced for the whole life of the app.
        /// </summary>
        private static Mutex startupMutex;

        public static bool IsDuplicateStartup { get; private set; }
        public static string CurrentDirectory;
        public static string InGameDirectory;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            startupMutex = new Mutex(true, "RalnemexInGameHost", out createdNew);
            IsDuplicateStartup = !createdNew;

            if (IsDuplicateStartup)
            {
                // Another instance runs: no window is opened.
                StartupUri = null;
                Shutdown();
            }

            base.OnStartup(e);
        }
    }
}
