using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Repräsentation eines ELVAZO-Menubaumes als Service-Objekt
    /// </summary>
    public class ScreenMenuTree : ScreenElement
    {
        /// <summary>
        /// Model-Menufile
        /// </summary>
        public Menufile Menufile { get; set; }

        public ScreenMenuTree()
        {
            Position = new Position(ScreenAnchor.Bottom);
        }
    }
}
