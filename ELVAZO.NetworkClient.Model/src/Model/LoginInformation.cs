using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELVAZO.NetworkClient.Model
{
    public class LoginInformation
    {
        public LoginInformation()
        {
            Configurations = new List<ConfigClient>();
            ActiveSessions = new List<SessionInfo>();
        }
        /// <summary>
        /// Alle verfügbaren Konfigurationen.
        /// </summary>
        public List<ConfigClient> Configurations { get; set; }
        /// <summary>
        /// Die zuletzt verwendete Konfiguration.
        /// </summary>
        public ConfigClient LastUsedConfiguration { get; set; }
        /// <summary>
        /// Alle derzeit aktiven Sitzungsinformationen.
        /// </summary>
        [XmlIgnore]
        public List<SessionInfo> ActiveSessions { get; private set; }
    }
}
