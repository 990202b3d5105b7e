/*
 * Popup search function whose default caption and icon offer to open a local PC file.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionSearchFileOpen : ScreenFunctionSearch
    {
        public ScreenFunctionSearchFileOpen()
        {
            IsPopup = true;
            Text = "PC-Datei öffnen...";
            Icon = ResourceIcon.CoreFileopen;
        }
    }
}
