using System;
using System.Configuration;
using System.IO;

namespace ELVAZO.NetworkClient.Debug.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Ordner der Client-Logs, Umgebungsvariablen werden aufgelöst; leer: der Ordner des TelnoNoAppenders (App.config: %envFolderPath{LocalApplicationData}/ELVAZO/Logs)
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string LogPath
        {
            get
            {
                string path = (string)this["LogPath"];
                return path.Length > 0 ? path : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ELVAZO", "Logs");
            }
        }
    }
}
