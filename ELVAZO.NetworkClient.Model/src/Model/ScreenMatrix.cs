using System;
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Matrix mit X, Y und Z-Achse wo jede Koordinaten einen Title-String hat
    /// </summary>
    public class ScreenMatrix : ScreenElement
    {
        /// <summary>
        /// Beliebiger Langtext-String
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// DataType für die Matrixzelle
        /// </summary>
        public DataType DataType { get; set; }
        /// <summary>
        /// Axis X
        /// </summary>
        public ScreenMatrixAxis AxisX { get; set; }
        /// <summary>
        /// Axis Y
        /// </summary>
        public ScreenMatrixAxis AxisY { get; set; }
        /// <summary>
        /// Axis Z
        /// </summary>
        public ScreenMatrixAxis AxisZ { get; set; }
        /// <summary>
        /// Matrixzelle
        /// </summary>
        public List<ScreenMatrixCell> Cells { get; set; }
        /// <summary>
        /// Length des Eingabewertes in Digitalstellen
        /// </summary>
        public decimal Length { get; set; }
        /// <summary>
        /// Länge des Eingabewertes als Anzahl der geforderten Zeichen
        /// </summary>
        /// <remarks>
        /// Die Breite muss so gewählt werden, dass der geforderte Wert vollständig
        /// eingegeben werden kann. Um den Punkt oder das Vorzeichen für negative Zahlen
        /// sollte man sich daher um eine Stelle vergrößern.
        /// <para/>
        /// Ist der Punkt bereits in den angegebenen Stellen enthalten (<c>Nachkommastellen > 0</c>) wird
        /// er nicht extra beachtet.
        /// </remarks>
        public int LengthInChars
        {
            get
            {
                int afterDot = Convert.ToInt32((Length - decimal.Truncate(Length)) * 10, System.Globalization.NumberFormatInfo.InvariantInfo);
                if (afterDot > 0)
                    return (int)decimal.Truncate(Length);
                return Convert.ToInt32(Length, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            set { Length = value; }
        }

        public ScreenMatrix()
        {
            Cells = new List<ScreenMatrixCell>();
            AxisX = new ScreenMatrixAxis();
            AxisY = new ScreenMatrixAxis();
            AxisZ = new ScreenMatrixAxis();
        }
    }
}
