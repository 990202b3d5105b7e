using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine Achse einer ScreenMatrix
    /// </summary>
    public class ScreenMatrixAxis : ScreenElement
    {
        /// <summary>
        /// Alle Titel dieser Achse
        /// </summary>
        /// <remarks>
        /// Die angegebenen Strings können an dieser Stelle schon optimiert worden sein
        /// (leere Spalten entfernt)
        /// </remarks>
        public List<string> Titles { get; set; }
        /// <summary>
        /// Für diese Achse ist <c>true</c> gesetzt wenn sie aus optisch
        /// einzelnen Spalten gebildet wird, aber Daten aus dem selben Datapoint
        /// einträgt.
        /// <para/>
        /// Die Achse ist dann eine Totalisierungsachse, die entweder der eine oder andere sein kann.
        /// </summary>
        public bool Totalized { get; set; }

        public ScreenMatrixAxis()
        {
            Titles = new List<string>();
        }
    }
}
