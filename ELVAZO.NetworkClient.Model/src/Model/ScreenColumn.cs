/*
 * Describes one list column: its wide and short header texts, alignment, width, optional
 * alternative color and data type, all held as plain settable properties.
 */
using ELVAZO.NetworkClient.Model.Enums;
using System.Drawing;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenColumn
    {
        public string TextWide { get; set; }
        public string TextSmall { get; set; }
        public ScreenColumnAlignment Alignment { get; set; }
        /// <summary>
        /// Width of column
        /// </summary>
        public int Width { get; set; }
        public Color? AlternativeColor { get; set; }
        public DataType DataType { get; set; }

        public ScreenColumn()
        {
        }
    }
}
