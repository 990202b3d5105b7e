using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt ein Element im Programmverzeichnis zur Verfügung.
    /// </summary>
    [Serializable]
    public abstract class MenufileEntry
    {
        public MenufileEntry()
        {
            Entries = new List<MenufileEntry>();
        }
         [NonSerialized,XmlIgnore]
         private ResourceIcon icon = null;
        /// <summary>
        /// Erhalte alle untergeordneten Elemente.
        /// </summary>
        [XmlIgnore]
        public List<MenufileEntry> Entries { get; private set; }
        /// <summary>
        /// Beschreibung des Elements.
        /// </summary>
        public string Beschreibung { get; set; }
        /// <summary>
        /// Die Icon-Nummer des Elements.
        /// </summary>
        [XmlIgnore]
        public int IconNummer { get; set; }

        /// <summary>
        /// Hole das Icon des Elements.
        /// </summary>
        [XmlIgnore]
        public ResourceIcon Icon { get { return icon; } set { icon = value; } }
    }
    public class MenufileGroup : MenufileEntry
    {

        /// <summary>
        /// Icon im geöffneten Zustand.
        /// </summary>
        [XmlIgnore]
        public ResourceIcon IconOpen { get; set; }
        /// <summary>
        /// Icon im geschlossenen Zustand.
        /// </summary>
        [XmlIgnore]
        public ResourceIcon IconClosed { get; set; }
    }
    public class MenufileGroupFavoriten : MenufileGroup
    {
        public MenufileGroupFavoriten()
        {
            Beschreibung = "Favoriten";
        }
    }
    public class MenufileGroupRecent : MenufileGroup
    {
        public MenufileGroupRecent()
        {
            Beschreibung = "Zuletzt benutzte Programme";
        }
    }

}
