namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// The file download completed server action.
    /// </summary>
    internal class FileDownloadCompletedServerAction : ServerAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloadCompletedServerAction"/> class.
        /// </summary>
        /// <param name="fileDownloadParameter">
        /// The file download parameter.
        /// </param>
        public FileDownloadCompletedServerAction(FileDownloadParameter fileDownloadParameter)
        {
            this.FileDownloadParameter = fileDownloadParameter;
        }

        /// <summary>
        /// Gets or sets the file download parameter.
        /// </summary>
        public FileDownloadParameter FileDownloadParameter { get; set; }
    }
}
