/*
 * Holds a chosen record, a chosen popup function, a marking and a record count; Markierung
 * defaults to None and RecordCount to zero.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Satzauswahl im Container (REC).
    /// </summary>
    public class RecordAction : ScreenAction
    {
        public ScreenRecord ChosenRecord { get; set; }
        public ScreenFunction ChosenPopup { get; set; }
        public RecordMarking Markierung { get; set; }
        public int RecordCount { get; set; }
    }
}
