/*
 * Event data that records which browse button was clicked; the constructor sets it and handlers
 * can only read it.
 */
using System;

namespace ELVAZO.NetworkClient.WindowsFormsView.Statusbar
{
    public class BrowseButtonClickedEventArgs : EventArgs
    {
        public BrowseButtonType ButtonType { get; private set; }

        public BrowseButtonClickedEventArgs(BrowseButtonType type)
        {
            ButtonType = type;
        }
    }
}
