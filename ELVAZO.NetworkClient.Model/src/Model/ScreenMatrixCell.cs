using System;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Serverseitig gepflegte Zelle einer Matrix
    /// </summary>
    public class ScreenMatrixCell : ScreenElement
    {
        private string data;
        /// <summary>
        /// Wert für den neu eingetragenen Wert
        /// </summary>
        public string Data { get { return data; } set { if (data != value) { if (OldData == null) OldData = data; data = value; } } }
        /// <summary>
        /// Wert für den vor der Eintragung vorhandenen Wert
        /// </summary>
        public string OldData { get; private set; }
        /// <summary>
        /// Gets the data as decimal if it is a valid decimal, otherwise <c>NULL</c>.
        /// </summary>
        /// <value>
        /// The data as decimal or <c>NULL</c>.
        /// </value>
        public decimal? DataAsDecimal { get { decimal val; if (Decimal.TryParse(Data, out val)) return val; return null; } }
        /// <summary>
        /// Format dieser Zelle
        /// </summary>
        public FieldDisplayMode DisplayMode { get; set; }
        /// <summary>
        /// Achse X
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Achse Y
        /// </summary>
        public int Y { get; set; }
        /// <summary>
        /// Achse Z
        /// </summary>
        public int Z { get; set; }
        /// <summary>
        /// Enthält das Feld einen Wert, der aktuell nicht OK ist?
        /// </summary>
        /// <remarks>
        /// Ein Feld ist <b>IsError</b>, wenn der Benutzer einen fehlerhaften Wert eingegeben hat oder wenn ein vorher fehlerhaftes Feld nun wieder in Ordnung ist.
        /// </remarks>
        public bool IsError { get; set; }
        /// <summary>
        /// Beschreibung des Felders, warum es fehlerhaft ist
        /// </summary>
        public string ErrorText { get; set; }
        /// <summary>
        /// Enthält das Feld einen veränderten Wert?
        /// </summary>
        public bool Modified
        {
            get
            {
                if (OldData == null || OldData == data)
                    return false;

                return true;
            }
            set
            {
                if (value == false)
                    OldData = null;
            }
        }
        /// <summary>
        /// Eindeutiger Name für die Matrixzelle
        /// </summary>
        public override string Name
        {
            get
            {
                return String.Format("M_{0}_{1}_{2}", Z.ToString("00", System.Globalization.NumberFormatInfo.InvariantInfo), Y.ToString("00", System.Globalization.NumberFormatInfo.InvariantInfo), X.ToString("00", System.Globalization.NumberFormatInfo.InvariantInfo));
            }
            set
            {
                string[] coord = value.Split('_');
                Z = Convert.ToInt32(coord[1], System.Globalization.NumberFormatInfo.InvariantInfo);
                Y = Convert.ToInt32(coord[2], System.Globalization.NumberFormatInfo.InvariantInfo);
                X = Convert.ToInt32(coord[3], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }
    }
}
