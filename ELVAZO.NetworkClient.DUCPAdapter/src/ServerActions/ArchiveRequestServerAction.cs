namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// The archive request server action.
    /// </summary>
    internal class ArchiveRequestServerAction : ServerAction
    {
        /// <summary>
        /// Gets or sets the archive request.
        /// </summary>
        public ArchiveRequest ArchiveRequest { get; set; }
    }
}
