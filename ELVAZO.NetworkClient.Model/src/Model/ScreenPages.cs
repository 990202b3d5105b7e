/*
 * Screen element that is flagged Containable when constructed, like ScreenStructure.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenPages : ScreenElement
    {
        public ScreenPages()
        {
            Containable = true;
        }
    }
}
