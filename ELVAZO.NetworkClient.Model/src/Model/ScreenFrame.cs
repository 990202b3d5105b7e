
namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Holds informations about a Frame, viewed in TelnoNo, in RPF it's called ARBP
    /// </summary>
    public class ScreenFrame : ScreenElement
    {
        public ScreenFrame()
        {
            this.Containable = true;
        }
    }
}
