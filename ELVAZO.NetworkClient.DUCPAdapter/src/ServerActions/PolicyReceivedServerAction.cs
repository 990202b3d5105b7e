namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The policy received server action.
    /// </summary>
    internal class PolicyReceivedServerAction : ServerAction
    {
    }
}
