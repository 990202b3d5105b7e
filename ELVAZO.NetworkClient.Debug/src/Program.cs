using System;
using System.Threading;
using System.Windows.Forms;

// log4net liest die Konfiguration (App.config) für das Repository, das diese Assembly als erste anfordert
[assembly: log4net.Config.XmlConfigurator]

namespace ELVAZO.NetworkClient.Debug
{
    internal static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung. Es läuft nur eine Instanz, ein zweiter Start holt sie in den Vordergrund.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            bool createdNew;
            using (Mutex mutex = new Mutex(true, "ELVAZO.NetworkClient.Debug", out createdNew))
            {
                if (createdNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new DebugForm());
                }
                else
                {
                    try
                    {
                        NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                    }
                    catch (Exception)
                    {
                        // Ohne user32 (mono) erreicht die Nachricht die laufende Instanz nicht
                    }
                }
            }
        }
    }
}
