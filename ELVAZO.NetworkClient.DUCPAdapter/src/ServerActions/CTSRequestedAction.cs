namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The cts requested action.
    /// </summary>
    internal class CTSRequestedAction : ServerAction
    {
    }
}
