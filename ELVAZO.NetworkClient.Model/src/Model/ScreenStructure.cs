using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Repräsentation eines ELVAZO-Bildschirmes als Service-Objekt
    /// </summary>
    public class ScreenStructure : ScreenElement
    {
        /// <summary>
        /// Programm-Nummer
        /// </summary>
        public string ProgramName { get; set; }
        /// <summary>
        /// Programm-Bildnummer
        /// </summary>
        public string MaskName { get; set; }
        /// <summary>
        /// Start-Zeit des Programmes
        /// </summary>
        public string StartTimeStamp { get; set; }
        /// <summary>
        /// Eindeutiger Name für den Bildname
        /// </summary>
        public override string Name
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", ProgramName, MaskName, StartTimeStamp);
            }
        }
        /// <summary>
        /// Anzeige-Konfiguration der Maske
        /// </summary>
        public ConfigPresentationMask MaskPresentationConfig { get; set; }
        /// <summary>
        /// Flache Liste aller ScreenField-Objekte.
        /// </summary>
        /// <remarks>
        /// Die Positionen dieser Felder geben die (numerische) Ordnung bei der Tab-Reihenfolge an.
        /// </remarks>
        public List<ScreenField> FlatFieldList { get; private set; }
        /// <summary>
        /// Liste aller zu ladenden ScreenImage-Objekte.
        /// </summary>
        public List<ScreenImage> FlatImageList { get; private set; }
        /// <summary>
        /// Kann das Bild geschlossen werden?
        /// </summary>
        public bool CanClose { get; set; }
        /// <summary>
        /// Wenn <c>true</c> ist dies ein PopUp
        /// </summary>
        public bool IsPopUp { get; set; }
        /// <summary>
        /// Text für die globale Titelzeile
        /// </summary>
        public string ProgramTitle { get; set; }
        /// <summary>
        /// Text für die Text-Statuszeile unter dem Bild
        /// </summary>
        public string StatusText { get; set; }
        /// <summary>
        /// Icon für dieses Screen
        /// </summary>
        /// <remarks>
        /// Wird kein Icon angegeben, sollte automatisch eines vom Backend angelegt werden. Kann es
        /// nicht erzeugt werden, oder sind keine Bibliotheken vorhanden, kann dieses Icon verwendet
        /// werden oder serverseitig nach Möglichkeiten des Anwendungsfalls so erstellt werden, dass
        /// es zum Bildinhalt passt.
        /// </remarks>
        public virtual ResourceIcon Icon { get; set; }
        /// <summary>
        /// Anderes Icon für die Anzeige
        /// </summary>
        /// <remarks>
        /// In der Anzeige sieht man das Bild, nach dem größerer Bildcontainer in der Programmleiste
        /// angeheftet werden. Der Wert überschreibt das Icon aus der Management-Console.
        /// </remarks>
        public ResourceIcon CustomIcon { get; set; }
        /// <summary>
        /// Wird hier ein Wert größer 1 übergeben, hat der Klient die angeforderte
        /// Größe für ein neues Fenster, außer eine gesetzte Programmkonfiguration
        /// greift dazwischen.
        /// </summary>
        public int? RequestedContainerSize { get; set; }
        public List<string> Policy { get; set; }
        public ScreenField PolicyFocus { get; set; }
        /// <summary>
        /// Alle ToggleFields des Bildes
        /// </summary>
        public List<ToggleField> ToggleFields { get; private set; }

        public ScreenStructure()
        {
            Containable = true;
            FlatFieldList = new List<ScreenField>();
            FlatImageList = new List<ScreenImage>();
            ToggleFields = new List<ToggleField>();
            Policy = new List<string>();
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ScreenStructure"/> has policy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this <see cref="ScreenStructure"/> has policy; otherwise, <c>false</c>.
        /// </value>
        public bool HasPolicy { get; set; }
        /// <summary>
        /// Gets a value indicating whether this <see cref="ScreenStructure"/> is policy governed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if policy governed; otherwise, <c>false</c>.
        /// </value>
        public bool PolicyApplied { get; set; }
    }
}
