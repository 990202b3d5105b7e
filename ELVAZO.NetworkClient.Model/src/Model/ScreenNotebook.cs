/*
 * Screen element type that adds no members to ScreenElement.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenNotebook : ScreenElement
    {
    }
}
