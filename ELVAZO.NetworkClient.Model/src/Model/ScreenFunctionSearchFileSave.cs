/*
 * Popup search function whose caption and icon offer to save a local PC file.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionSearchFileSave : ScreenFunctionSearch
    {
        public ScreenFunctionSearchFileSave()
        {
            IsPopup = true;
            Text = "PC-Datei speichern...";
            Icon = ResourceIcon.CoreFilesave;
        }
    }
}
