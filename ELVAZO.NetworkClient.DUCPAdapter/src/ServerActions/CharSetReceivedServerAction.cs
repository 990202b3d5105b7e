namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The char set received server action.
    /// </summary>
    internal class CharSetReceivedServerAction : ServerAction
    {
        /// <summary>
        /// Gets or sets the server char set.
        /// </summary>
        public string ServerCharSet { get; set; }
    }
}
