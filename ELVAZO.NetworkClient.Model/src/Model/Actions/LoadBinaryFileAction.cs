using System.IO;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Datei vom Server laden (FIL), der Inhalt wird in TargetStream geschrieben.
    /// </summary>
    public class LoadBinaryFileAction : ScreenAction
    {
        public string FileName { get; set; }
        public Stream TargetStream { get; set; }
    }
}
