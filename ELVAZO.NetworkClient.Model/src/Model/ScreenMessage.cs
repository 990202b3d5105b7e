using System.Text.RegularExpressions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Repräsentation einer Infobox auf einem Screen
    /// </summary>
    public class ScreenMessage
    {
        /// <summary>
        /// Überschrift der Meldungsbox
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Typ der Meldung: Question, Exlamation, Stop, Info
        /// </summary>
        public MessageType MessageType { get; set; }
        /// <summary>
        /// Angeforderte Tasten-Kombination, die wieder an den Server kommen muss.
        /// </summary>
        public MessageButtons Buttons { get; set; }
        /// <summary>
        /// Meldungstext
        /// </summary>
        /// <remarks>
        /// Der gesetzte Text muss <b>immer</b> mit <b>Environment.NewLine</b> lesbar sein - wird
        /// <c>&lt;BR&gt;</c> gefunden, wird dies zu den newline-Werten umgesetzt.
        /// </remarks>
        public string Text
        {
            get { return text; }
            set
            {
                if (value != null)
                    text = Regex.Replace(value, "<BR>", System.Environment.NewLine, RegexOptions.IgnoreCase);
                else
                    text = value;
            }
        }
        private string text = null;

        /// <summary>
        /// Überschrift vor dem Trenner unter dem Titel - bspw. für Berechtigungsbezeichnung
        /// </summary>
        public string HeadingLine { get; set; }
        /// <summary>
        /// Link am Ende des Textes
        /// </summary>
        public string Link { get; set; }
        /// <summary>
        /// Zusatzinformation im Falle der Anzeige eines Execpiton-Textes, der für den Anwender
        /// nicht relevant ist, aber einem Applicationsupport helfen kann
        /// </summary>
        public string MoreInfo { get; set; }
    }
}
