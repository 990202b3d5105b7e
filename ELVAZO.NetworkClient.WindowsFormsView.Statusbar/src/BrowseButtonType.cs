namespace ELVAZO.NetworkClient.WindowsFormsView.Statusbar
{
    // Werte 0/1 = Index des Blätter-Buttons (0 zurück, 1 weiter)
    public enum BrowseButtonType
    {
        BrowseDown = 0,
        BrowseUp = 1
    }
}
