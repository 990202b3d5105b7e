namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The file download started server action.
    /// </summary>
    internal class FileDownloadStartedServerAction : ServerAction
    {
    }
}
