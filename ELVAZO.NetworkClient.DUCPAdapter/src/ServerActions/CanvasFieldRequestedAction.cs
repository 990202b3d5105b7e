namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The canvas field requested action.
    /// </summary>
    internal class CanvasFieldRequestedAction : ServerAction
    {
        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        public int Index { get; set; }
    }
}
