using System.Configuration;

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
        /// Ordner der Client-Logs (TelnoNoAppender, App.config: %envFolderPath{LocalApplicationData}/ELVAZO/Logs), Umgebungsvariablen werden aufgelöst.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("%HOME%/.local/share/ELVAZO/Logs")]
        public string LogPath
        {
            get { return (string)this["LogPath"]; }
        }
    }
}
