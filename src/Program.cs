/*
 * Runs the application as a single instance per session. A named mutex in the session-local
 * namespace tells whether this process is the first. A later process broadcasts a registered
 * window message so the running instance can react, then exits. The first process routes UI-thread
 * and app-domain exceptions to the logger and loads the shared Settings. It then runs MainWindow
 * and releases the mutex once the message loop ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FenreNia.Screens;
using FenreNia.Settings;
using FenreNia.Utils;
using NLog;

namespace FenreNia
{
    internal static class Program
    {

        /// <summary>
        /// Null until Main assigns it, so it must not be read before Main reaches the load step.
        /// </summary>
        public static SettingsProvider Settings;

        private static readonly ILogger _logger = LogManager.GetLogger("Application");

        public static class SingleInstance
        {
            /// <summary>
            /// Fixed GUID that both the mutex name and the message name are built from, so every
            /// instance derives the same ones.
            /// </summary>
            public static readonly Guid ProgramGuid = Guid.Parse("d3de7ad8-cf21-427b-9601-5b1e8b272d7e");
            public static readonly int ShowFirstInstanceMessageId = WinAPI.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", ProgramGuid);
            /// <summary>
            /// Kept in a static field so Stop can release the same object Start created.
            /// </summary>
            private static Mutex mutex = null;
            public static bool Start()
            {
                // The "Local\" prefix scopes the mutex to the current session, so instances in
                // other sessions do not block this one.
                string mutexName = string.Format("Local\\{0}", ProgramGuid);

                bool createdNew;
                // With initiallyOwned true, this thread owns the mutex only when createdNew is
                // true; if it already existed, ownership is not taken.
                mutex = new Mutex(true, mutexName, out createdNew);

                return createdNew;
            }

            public static void ShowFirstInstance()
            {
                // HWND_BROADCAST posts to every top-level window without waiting, so this process
                // can exit at once.
                WinAPI.PostMessage(
                    (IntPtr)WinAPI.HWND_BROADCAST,
                    ShowFirstInstanceMessageId,
                    IntPtr.Zero,
                    IntPtr.Zero);
            }

            public static void Stop()
            {
                // ReleaseMutex needs the calling thread to own the mutex; Main only reaches this
                // on the thread whose Start returned true.
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {

            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += Application_ThreadException;
            // Sends UI-thread exceptions to the ThreadException handler instead of the default
            // dialog; it must be set before any control is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Loaded before MainWindow is constructed, so the window sees loaded values.
            Settings = new SettingsProvider();
            Settings.Load();

            Application.Run(new MainWindow());
            SingleInstance.Stop();
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _logger.Error(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case ex is null.
            var ex = e.ExceptionObject as Exception;
            _logger.Error(ex);
        }
    }
}
