using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt das Grundgerüst für die Server-Elemente zur Verfügung(Häufig mit Schnittstellenversion 5).
    /// </summary>
    [Serializable]
    public abstract class ScreenElement
    {
        protected ScreenElement()
        {
            Elements = new List<ScreenElement>();
 
        }
        /// <summary>
        /// Gibt die enthaltenen Elemente zurück.
        /// </summary>
        public List<ScreenElement> Elements { get; private set; }
        /// <summary>
        /// Gibt an ob es sich um ein beinhaltendes Element handelt.
        /// </summary>
        public bool Containable { get; protected set; }
        /// <summary>
        /// Name
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// Position
        /// </summary>
        public Position Position { get; set; }
        public override string ToString() //Used by Designer
        {
            return string.IsNullOrEmpty(Name)?"<unbenannt>" : Name;
        }
    }
    /// <summary>
    /// Stellt eine Funktion aus den Aufgabengruppen in der Programmauswahl zur Verfügung.
    /// </summary>
    public class ScreenAufgabengruppenItem : ScreenElement
    {
        /// <summary>
        /// Erhalte den Namen
        /// </summary>
        public override string Name { get; set; }
        /// <summary>
        /// Der auszuführende Befehl.
        /// </summary>
        public string Befehl { get; set; }
        /// <summary>
        /// Der zugehörige Eintrag in der UBID.
        /// </summary>
        public string Ubidx { get; set; }
        /// <summary>
        /// A ResourceIcon instance
        /// </summary>
        public ResourceIcon Icon { get; set; }
        public override string ToString() //Used by Designer
        {
            return Name;
        }
    }
    /// <summary>
    /// Stellt eine Funktion im Drucktextfeld zur Verfügung.
    /// </summary>
    public class ScreenFunction : ScreenElement
    {
        /// <summary>
        /// Name der Funktion.
        /// </summary>
        public override string Name { get; set; }
        /// <summary>
        /// Text der Funktion.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Shortcut um Funktion zu aufzurufen.
        /// </summary>
        public string Shortcut { get; set; }
        /// <summary>
        /// Shift-Taste als Modifikator verwenden?
        /// </summary>
        public bool Shift { get; set; }
        /// <summary>
        /// Icon-Nummer der Funktion.
        /// </summary>
        public short Icon { get; set; }
        /// <summary>
        /// Funktion immer anzeigen?
        /// </summary>
        public bool DisplayAlways { get; set; }
        /// <summary>
        /// Handelt es sich um ein Popup?
        /// </summary>
        public bool IsPopup { get; set; }
 
        public override string ToString() // Used by designer
        {            
            return (string.IsNullOrEmpty(Name)?"":  Name + ": ") + Text + (IsPopup ? "[Popup]" : "[Function]");
        }
    }
    public class ScreenFunctionAdditional : ScreenFunction
    {
    }
 
    /// <summary>
    /// Stellt ein Feld in der Bildschirmmaske zur Verfügung.
    /// </summary>
    public class ScreenCanvasField
    {
        public ScreenCanvasField()
        {
            AllowedAlignments = new List<Enums.ScreenCanvasFieldAlignment>();
        }
        /// <summary>
        /// Name des Feldes.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Beschreibung des Feldes.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Breite des Feldes.
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Ausrichtung des Feldes.
        /// </summary>
        public Enums.ScreenCanvasFieldAlignment Alignment { get; set; }
        /// <summary>
        /// Einstellungen Element gesetzt?
        /// </summary>
        public bool HasSettingsPage { get; set; }
        /// <summary>
        /// Element kann gelöscht werden?
        /// </summary>
        public bool CanBeDeleted { get; set; }
        /// <summary>
        /// Erlaubte Ausrichtungen.
        /// </summary>
        public List<Enums.ScreenCanvasFieldAlignment> AllowedAlignments { get; set; }
        /// <summary>
        /// Zeile.
        /// </summary>
        public int Row { get; set; }
        /// <summary>
        /// Spalte.
        /// </summary>
        public int Column { get; set; }
        /// <summary>
        /// Erhalte wahr wenn es sich um ein Druckmarkierungsfeld handelt.
        /// </summary>
        public bool IsPrintMark
        {
            get
            {
                return Column == 0;
            }
            set
            {
                if (value)
                {
                    Column = 0;
                }
            }
        }
        /// <summary>
        /// Erhalte wahr wenn das Feld gelöscht ist.
        /// </summary>
        public bool Deleted
        {
            get
            {
                return Row == 0;
            }
            set
            {
                if (value)
                {
                    Row = 0;
                    Column = 0;
                }

            }
        }
        /// <summary>
        /// Passt einen Punkt hinsichtlich der Ausrichtung des Feldes an.
        /// </summary>
        /// <param name="p">Der Punkt.</param>
        /// <returns>
        /// Der angepasste Punkt.
        /// <para>
        /// <see cref="Model.Enums.ScreenCanvasFieldAlignment.Rechts "/> oder
        /// <see cref="Model.Enums.ScreenCanvasFieldAlignment.Vorzeichen"/>: der X-Wert wird um <see cref="Width"/> minus eins erhöht.
        /// </para></returns>
        public System.Drawing.Point FormatPoint(System.Drawing.Point p)
        {
            if (Alignment == Enums.ScreenCanvasFieldAlignment.Rechts
                || Alignment == Enums.ScreenCanvasFieldAlignment.Vorzeichen)
            {
                return new System.Drawing.Point(p.X + (Width - 1), p.Y);
            }
            else
            {
                return p;
            }

        }
    }
    /// <summary>
    /// Stellt eine Funktion im Suchdialog zur Verfügung.
    /// </summary>
    public class ScreenFunctionSearch : ScreenFunction
    {
        //siehe auch SCOF
        /// <summary>
        /// True wenn der alternative Modus dieser Funktion aufzurufen ist.
        /// </summary>
        public bool AlternateActions { get; set; }
    }
    /// <summary>
    /// Stellt eine Funktion im Suchdialog zur Verfügung.
    /// </summary>
    public class ScreenFunctionSearchFunction : ScreenFunctionSearch
    {
    }
}
