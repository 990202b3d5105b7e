using System;
using System.Runtime.InteropServices;

namespace ELVAZO.NetworkClient.Debug
{
    internal static class NativeMethods
    {
        internal const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// Nachricht, mit der ein zweiter Start die laufende Instanz in den Vordergrund holt.
        /// </summary>
        internal static readonly int WM_SHOWME = RegisterShowMe();

        [DllImport("user32")]
        internal static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);

        private static int RegisterShowMe()
        {
            try
            {
                return RegisterWindowMessage("WM_SHOWME_ELVAZO_DEBUG");
            }
            catch (Exception)
            {
                // Ohne user32 (mono): WM_APP + 1, kommt nur aus dem eigenen Prozess
                return 0x8001;
            }
        }
    }
}
