using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt eine Serverkonfiguration zur Verfügung.
    /// </summary>
    public class ConfigClient
    {
        public ConfigClient()
        {
        }
        string name = null;
        string library = null;
        /// <summary>
        /// Server Name oder IP-Adresse.
        /// </summary>
        public string ServerAddress { get; set; }
        /// <summary>
        /// Bibliothek.
        /// </summary>
        public string Library { get { return library == null ? null : library.ToUpper(); } set { library = value; } }
        /// <summary>
        /// Portnummer
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// SSL benutzen?
        /// </summary>
        public bool UseSsl { get; set; }
        /// <summary>
        /// Discovery-Modus.
        /// </summary>
        public AutodiscoverMode Autodiscover { get; set; }
        /// <summary>
        /// Url für den Anmeldungsdienst
        /// </summary>
        public string AuthenticationServiceUrl { get; set; }
        /// <summary>
        /// Name der zuletzt benutzten Benutzerkennung.
        /// </summary>
        public string LastUserId { get; set; }
        /// <summary>
        /// Zeitstempel des letzten Verwendens dieser Configuration.
        /// </summary>
        public DateTime? LastUsedDate { get; set; }
        /// <summary>
        /// Die Design Konfiguration.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public ConfigPresentation PresentationConfig { get; set; }
        /// <summary>
        /// SSO möglich.
        /// </summary>
        [IgnoreDataMember,XmlIgnore]
        public bool SingleSignOnPossible { get; set; }
        /// <summary>
        /// Hole den Namen
        /// </summary>
        public string Name 
        {
            get
            {
                if(string.IsNullOrEmpty(name)){
                    return Library + "@" + ServerAddress + ":" + Port;
                }
                return name.ToUpper();
            }
            set
            {
                name = value;
            }
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
