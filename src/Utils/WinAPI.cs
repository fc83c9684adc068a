using System;
using System.Runtime.InteropServices;

namespace FenreNia.Utils
{
    /// <summary>
    /// user32 calls for the single-instance signal. Under Mono "user32" is the stand-in
    /// libuser32.so of stubs/user32, built beside the exe.
    /// </summary>
    public static class WinAPI
    {
        public const int HWND_BROADCAST = 0xffff;
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32", CharSet = CharSet.Unicode, EntryPoint = "RegisterWindowMessageW")]
        private static extern int RegisterWindowMessageNative(string message);

        [DllImport("user32", EntryPoint = "PostMessageW")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Every process that registers the same text gets the same message id.
        /// </summary>
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            return RegisterWindowMessageNative(string.Format(format, args));
        }

        public static void ShowToFront(IntPtr handle)
        {
            ShowWindow(handle, SW_SHOWNORMAL);
            SetForegroundWindow(handle);
        }
    }
}
