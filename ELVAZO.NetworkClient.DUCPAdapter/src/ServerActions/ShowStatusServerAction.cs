namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The show status server action.
    /// </summary>
    internal class ShowStatusServerAction : ServerAction
    {
    }
}
