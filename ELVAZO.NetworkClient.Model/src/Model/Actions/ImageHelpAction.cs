using System.Drawing;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Hilfe zu einem Bild (nur im Client).
    /// </summary>
    public class ImageHelpAction : ScreenAction
    {
        public ScreenImage ScreenImage { get; set; }
        public Size DisplaySize { get; set; }
        public float Skalierung { get; set; }
    }
}
