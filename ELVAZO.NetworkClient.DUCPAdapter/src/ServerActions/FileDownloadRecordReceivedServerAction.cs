namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The file download record received server action.
    /// </summary>
    internal class FileDownloadRecordReceivedServerAction : ServerAction
    {
    }
}
