/*
 * Popup search function whose default caption and icon offer a calendar.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionSearchCalendar : ScreenFunctionSearch
    {
        public ScreenFunctionSearchCalendar()
        {
            IsPopup = true;
            Text = "Kalender anzeigen...";
            Icon = ResourceIcon.UserInteractionDate;
            // The colour and file searches in this model do not set this flag.
            AlternateActions = true;
        }
    }
}
