using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Datensatz
    /// </summary>
    /// <remarks>
    /// Die Position im Feld entspricht wie im COBOL-Programm der Zeilennummer, ab
    /// der ein Record-Cycle beim Scrolldisp beginnt (R-Felder).
    /// </remarks>
    public class ScreenRecord
    {
        public string Key { get; set; }
        public bool Selectable { get; set; }
        public List<ScreenRecord> SubRecords { get; set; }
        public List<ScreenCell> Cells { get; private set; }

        public ScreenRecord()
        {
            SubRecords = new List<ScreenRecord>();
            Cells = new List<ScreenCell>();
        }
    }
}
