namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The binary file requested action.
    /// </summary>
    internal class BinaryFileRequestedAction : ServerAction
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether convert.
        /// </summary>
        public bool Convert { get; set; }
    }
}
