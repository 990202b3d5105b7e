namespace ELVAZO.NetworkClient.WindowsFormsView.Statusbar
{
    public enum StatusbarContainerInfoType
    {
        None,
        FirstRow,
        LastRow
    }
}
