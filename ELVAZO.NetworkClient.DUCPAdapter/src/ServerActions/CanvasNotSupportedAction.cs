namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The canvas not supported action.
    /// </summary>
    internal class CanvasNotSupportedAction : ServerAction
    {
    }
}
